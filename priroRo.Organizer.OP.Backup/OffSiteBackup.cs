using Hangfire;
using NLog;
using priroRo.Organizer.OP.Common;

namespace priroRo.Organizer.OP.Backup
{
    /// <summary>
    /// The server's recurring off-site backup job.
    /// </summary>
    public static class OffSiteBackup
    {
        private static readonly Logger logger = LogManager.GetLogger("OffSiteBackup");

        /// <summary>
        /// Re-reads the settings, since the manager changes them, and backs up off-site with the
        /// stored account only when the backup mode is AutomaticOffSite. The backup records its
        /// outcome in the settings.
        /// </summary>
        [Queue("backup_queue")]
        public static void Start()
        {
            var configuration = priroRoOrganizerConfiguration.Instance;
            configuration.Read();
            if (configuration.BackupMode != BackupMode.AutomaticOffSite)
                return;

            new priroRoOrganizerBackup(new OffSiteBackupStorageProvider(configuration.BackupUserName, configuration.BackupPassword))
                .Start(progress => logger.Info(progress));
        }
    }
}
