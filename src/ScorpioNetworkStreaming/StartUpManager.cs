/*
 * Adds or removes this executable in the current user's Run registry key so Windows starts it at
 * sign-in, and reports whether that entry exists. IsAutoStart is read from the registry once, when
 * the class is first used, and the add and remove methods do not update it, so callers set it
 * themselves.
 */
using Microsoft.Win32;
using System.Reflection;

namespace ScorpioNetworkStreaming
{
    /// <summary>
    /// Starts this program with Windows for the current user, through the user's Run key.
    /// </summary>
    public static class StartUpManager
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = "ScorpioNetworkStreaming";

        public static bool IsAutoStart { get; set; } = IsInStartUp();

        public static void AddInStartUp()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                // The path is quoted so that a path with spaces reads as one command.
                key.SetValue(ValueName, "\"" + Assembly.GetEntryAssembly().Location + "\"");
            }
        }

        public static void RemoveFromStartUp()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                // Passing false makes a missing value not an error.
                key.DeleteValue(ValueName, false);
            }
        }

        private static bool IsInStartUp()
        {
            // OpenSubKey gives null when the key does not exist, and ?. turns that into false.
            using (var key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                return key?.GetValue(ValueName) != null;
            }
        }
    }
}
