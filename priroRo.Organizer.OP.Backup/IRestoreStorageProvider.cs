/*
 * Restore storage contract: read the database backup, check a named document exists, fetch its
 * thumbnail bytes, and save it to a destination path.
 */
namespace priroRo.Organizer.OP.Backup
{
    public interface IRestoreStorageProvider
    {

        string GetDatabaseBackup();
        
        bool DocumentExists(string fileName);

        byte[] GetDocumentThumbnail(string fileName);

        void SaveDocument(string fileName, string destinationFilePath);
    }
}
