/*
 * Gives bindings the served folder, the port and the host name, reading and saving the first two
 * through the user's settings.
 */
using ScorpioNetworkStreaming.Properties;
using System;

namespace ScorpioNetworkStreaming
{
    public class ViewModel
    {
        /// <summary>
        /// The served folder: the one last picked, else the user's Videos folder.
        /// </summary>
        public string BasePath
        {
            get
            {
                var basePath = Settings.Default.BasePath;
                // A null or empty saved path falls back to the user's Videos folder.
                return string.IsNullOrEmpty(basePath) ? Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) : basePath;
            }
            set
            {
                Settings.Default.BasePath = value;
                // Saving at once keeps the picked folder for the next start.
                Settings.Default.Save();
            }
        }

        public int Port => Settings.Default.Port;

        public string HostName => MainWindow.GetLocalIPAddress();
    }
}
