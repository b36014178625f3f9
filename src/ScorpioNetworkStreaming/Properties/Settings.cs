using System.Configuration;

namespace ScorpioNetworkStreaming.Properties
{
    /// <summary>
    /// The user's settings, kept in their user.config from one start to the next.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so settings read and written from several threads are
        /// serialized.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// An empty default means no folder was picked; ViewModel then serves Videos.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string BasePath
        {
            get { return (string)this["BasePath"]; }
            set { this["BasePath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8888")]
        public int Port
        {
            get { return (int)this["Port"]; }
        }
    }
}
