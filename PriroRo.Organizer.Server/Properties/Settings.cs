using System.Configuration;

namespace PriroRo.Organizer.Server.Properties
{
    /// <summary>
    /// The server console's settings, kept for every user in the server settings file that the
    /// backup, restore and migration tools read.
    /// </summary>
    [SettingsProvider(typeof(ServerSettingsProvider))]
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8001")]
        public string Port
        {
            get { return (string)this["Port"]; }
            set { this["Port"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string IPAddress
        {
            get { return (string)this["IPAddress"]; }
            set { this["IPAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LocalPath
        {
            get { return (string)this["LocalPath"]; }
            set { this["LocalPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool VersioningEnabled
        {
            get { return (bool)this["VersioningEnabled"]; }
            set { this["VersioningEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MaxNumberOfVersions
        {
            get { return (int)this["MaxNumberOfVersions"]; }
            set { this["MaxNumberOfVersions"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue(@"Data Source=.\SQLExpress;Initial Catalog=priroRoDB;Integrated Security=True")]
        public string ConnectionString
        {
            get { return (string)this["ConnectionString"]; }
            set { this["ConnectionString"] = value; }
        }
    }
}
