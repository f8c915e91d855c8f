namespace priroRo.Organizer.OP.Common
{
    using Westwind.Utilities.Configuration;
    using System;
    using System.IO;

    /// <summary>
    /// Settings for one install, read and saved through the Westwind AppConfiguration base. All
    /// paths hang off the shared application-data folder, so every user of the machine sees the
    /// same data and settings.
    /// </summary>
    public class priroRoOrganizerConfiguration : AppConfiguration
    {
        private static priroRoOrganizerConfiguration instance;

        /// <summary>
        /// Determines the installation mode for this copy of priroRo Organizer.
        /// </summary>
        public InstallationMode InstallationMode { get; set; }

        /// <summary>
        /// Determines wether versioning is enabled or not.
        /// </summary>
        public bool VersioningEnabled { get; set; }

        /// <summary>
        /// Determines wether audit logging is enabled or not.
        /// </summary>
        public bool AuditLoggingEnabled { get; set; }

        /// <summary>
        /// Determines the maximum number of versions to store of a document.
        /// </summary>
        public int MaxNumberOfVersions { get; set; }

        /// <summary>
        /// Determines the backup mode for this copy of priroRo Organizer
        /// </summary>
        public BackupMode BackupMode { get; set; }

        /// <summary>
        /// The backup account user name to use for an off-site backup.
        /// </summary>
        public string BackupUserName { get; set; }

        /// <summary>
        /// The backup account password to use for an off-site backup
        /// </summary>
        public string BackupPassword { get; set; }

        /// <summary>
        /// Timestamp of the last backup created by this copy of priroRo Organizer
        /// </summary>
        public DateTime? LastBackupCreated { get; set; }
        
        /// <summary>
        /// The last backup error that occurred, if any.
        /// </summary>
        public string LastBackupError { get; set; }

        /// <summary>
        /// The address of the off-site backup service.
        /// </summary>
        public string OffSiteBackupServiceUrl { get; set; }

        /// <summary>
        /// The address of the blob storage that holds off-site backups.
        /// </summary>
        public string OffSiteBackupStorageUrl { get; set; }

        /// <summary>
        /// The account information we have for the currently logged in user.
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// The path to the application's data directory.
        /// </summary>
        public string ApplicationDataDirectoryPath;

        /// <summary>
        /// The document directory path. Where our files are stored.
        /// </summary>
        public string DocumentDirectoryPath { get; set; }

        /// <summary>
        /// The temporary directory path.
        /// </summary>
        public string TempDirectoryPath { get; set; }

        /// <summary>
        /// The search index directory path.
        /// </summary>
        public string SearchIndexDirectoryPath { get; set; }
        
        /// <summary>
        /// The path to the database that our application uses.
        /// </summary>
        public string DatabaseFilePath { get; set; }

        /// <summary>
        /// The path to the database that holds the server's background jobs.
        /// </summary>
        public string HangfireDatabaseFilePath { get; set; }

        /// <summary>
        /// Path to the server running file
        /// </summary>
        public string ServerRunningMarkerFilePath { get; set; }

        /// <summary>
        /// Lazily creates and initializes a single shared instance on first access. The null check
        /// has no lock, so two threads hitting it first at the same time can each build and
        /// initialize their own copy.
        /// </summary>
        public static priroRoOrganizerConfiguration Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new priroRoOrganizerConfiguration();
                    // Initialize loads the stored settings over the constructor defaults, so
                    // values saved in Settings.xml win over the defaults below.
                    instance.Initialize();
                }

                return instance;
            }
        }

        /// <summary>
        /// Fills in defaults only; nothing is read from disk here. Call Initialize, or use
        /// Instance, to get the saved values.
        /// </summary>
        public priroRoOrganizerConfiguration()
        {
            ApplicationDataDirectoryPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "priroRo LLC",
                "priroRo Organizer"
                );

            // The derived paths are computed from ApplicationDataDirectoryPath once, in the
            // constructor, so changing that field later does not move them.
            DocumentDirectoryPath = Path.Combine(ApplicationDataDirectoryPath, "Documents");
            TempDirectoryPath = Path.Combine(ApplicationDataDirectoryPath, "_Temporary-Files");
            SearchIndexDirectoryPath = Path.Combine(ApplicationDataDirectoryPath, "_Search-Index-Do-Not-Delete");
            DatabaseFilePath = Path.Combine(ApplicationDataDirectoryPath, "priroRoOrganizer.db");
            ServerRunningMarkerFilePath = Path.Combine(ApplicationDataDirectoryPath, "Server.running");
            HangfireDatabaseFilePath = Path.Combine(ApplicationDataDirectoryPath, "Hangfire.db");

            InstallationMode = Common.InstallationMode.NotConfigured;
            VersioningEnabled = true;
            AuditLoggingEnabled = true;

            // Zero is the default limit on stored versions per document.
            MaxNumberOfVersions = 0;
            BackupMode = Common.BackupMode.NotConfigured;
            BackupUserName = string.Empty;
            BackupPassword = string.Empty;
            LastBackupCreated = null;
            LastBackupError = string.Empty;
            OffSiteBackupServiceUrl = "https://archive-service.example";
            OffSiteBackupStorageUrl = "https://archivestore.example";

            Account = string.Empty;
        }

        /// <summary>
        /// Called by the base class when no provider is given. It creates the data folder first,
        /// because the XML provider writes Settings.xml into it and fails if the folder is missing.
        /// </summary>
        protected override IConfigurationProvider OnCreateDefaultProvider(string sectionName, object configData)
        {
            if (!Directory.Exists(ApplicationDataDirectoryPath))
            {
                Directory.CreateDirectory(ApplicationDataDirectoryPath);
            }

            var configFile = Path.Combine(ApplicationDataDirectoryPath, "Settings.xml");
            var provider = new XmlFileConfigurationProvider<priroRoOrganizerConfiguration>
            {
                XmlConfigurationFile = configFile
            };

            provider.EncryptionKey = "{ENCRYPTION-KEY-PLACEHOLDER}";
            // Names must match the property names exactly, comma separated. Renaming
            // BackupPassword or Account changes which values get encrypted, and nameof keeps the
            // two in step.
            provider.PropertiesToEncrypt = string.Format("{0},{1}", nameof(BackupPassword), nameof(Account));
            return provider;
        }
    }
}
