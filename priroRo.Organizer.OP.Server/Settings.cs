/*
 * Gives the server static, read-only access to configuration values: the document, temp, search
 * index, database and marker file paths, plus the versioning and audit logging switches.
 */
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.Search;

namespace priroRo.Organizer.OP.Server
{
    public static class Settings
    {
        /// <summary>
        /// Every property reads through this on each call with no caching, so assigning a different
        /// configuration object changes all of them at once.
        /// </summary>
        public static priroRoOrganizerConfiguration Configuration { get; set; } = priroRoOrganizerConfiguration.Instance;

        public static bool VersioningEnabled
        {
            get { return Configuration.VersioningEnabled; }
        }

        public static int MaxNumberOfVersions
        {
            get { return Configuration.MaxNumberOfVersions; }
        }


        public static string RepositoryDirectory
        {
            get { return Configuration.DocumentDirectoryPath; }
        }


        public static string TempFilesDirectory
        {
            get { return Configuration.TempDirectoryPath; }
        }

        public static string SearchIndexDirectory
        {
            get { return Configuration.SearchIndexDirectoryPath; }
        }

        public static string DatabaseFile
        {
            get { return Configuration.DatabaseFilePath; }
        }

        public static string MarkerFile
        {
            get { return Configuration.ServerRunningMarkerFilePath; }
        }

        public static bool AuditLoggingEnabled
        {
            get { return Configuration.AuditLoggingEnabled; }
        }
    }
}
