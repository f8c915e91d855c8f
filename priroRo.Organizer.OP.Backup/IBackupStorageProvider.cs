/*
 * Backup storage contract: check whether a named file exists, and store a file, raw bytes or
 * database backup text under a given name.
 */
namespace priroRo.Organizer.OP.Backup
{
    public interface IBackupStorageProvider
    {
        bool FileExists(string fileName);


        void SaveFile(string originalFilePath, string fileName);

        void SaveBytes(byte[] thumbnail, string thumbnailFileName);

        void SaveDatabaseBackup(string databaseBackup, string databaseBackupFileName);
    }
}
