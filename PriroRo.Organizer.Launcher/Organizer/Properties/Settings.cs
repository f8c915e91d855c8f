using System.Configuration;

namespace PriroRo.Organizer.Properties
{
    /// <summary>
    /// The client's settings, kept per user.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The client's own data folder (folder monitors, processing folders); empty until the
        /// first start sets it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string DataPath { get { return (string)this["DataPath"]; } set { this["DataPath"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool FirstRun { get { return (bool)this["FirstRun"]; } set { this["FirstRun"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableSoftwareRendering { get { return (bool)this["EnableSoftwareRendering"]; } set { this["EnableSoftwareRendering"] = value; } }
    }
}
