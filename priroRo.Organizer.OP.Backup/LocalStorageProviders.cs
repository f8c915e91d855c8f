using System.IO;

namespace priroRo.Organizer.OP.Backup
{
    /// <summary>
    /// A backup in a folder: the .eobx file in the folder, documents and thumbnails in its
    /// Documents subfolder.
    /// </summary>
    public class LocalBackupStorageProvider : IBackupStorageProvider
    {
        private readonly string backupPath;
        private readonly string documentsPath;

        public LocalBackupStorageProvider(string backupPath)
        {
            if (!Directory.Exists(backupPath))
                throw new DirectoryNotFoundException("Invalid Backup Path: " + backupPath);
            this.backupPath = backupPath;
            documentsPath = Directory.CreateDirectory(Path.Combine(backupPath, "Documents")).FullName;
        }

        public bool FileExists(string fileName)
        {
            return File.Exists(Path.Combine(documentsPath, fileName));
        }

        public void SaveFile(string originalFilePath, string fileName)
        {
            File.Copy(originalFilePath, Path.Combine(documentsPath, fileName));
        }

        public void SaveBytes(byte[] thumbnail, string thumbnailFileName)
        {
            File.WriteAllBytes(Path.Combine(documentsPath, thumbnailFileName), thumbnail);
        }

        public void SaveDatabaseBackup(string databaseBackup, string databaseBackupFileName)
        {
            File.WriteAllText(Path.Combine(backupPath, databaseBackupFileName), databaseBackup);
        }
    }

    /// <summary>
    /// Reads a backup written by LocalBackupStorageProvider, given its .eobx file.
    /// </summary>
    public class LocalRestoreStorageProvider : IRestoreStorageProvider
    {
        private readonly string backupFile;
        private readonly string documentsPath;

        public LocalRestoreStorageProvider(string backupFile)
        {
            this.backupFile = backupFile;
            documentsPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(backupFile)), "Documents");
        }

        public string GetDatabaseBackup()
        {
            return File.ReadAllText(backupFile);
        }

        public bool DocumentExists(string fileName)
        {
            return File.Exists(DocumentPath(fileName));
        }

        /// <summary>
        /// Null when the document was backed up without a thumbnail.
        /// </summary>
        public byte[] GetDocumentThumbnail(string fileName)
        {
            var thumbnailPath = DocumentPath(fileName) + SQLiteDAL.Document.THUMBNAILEXT;
            return File.Exists(thumbnailPath) ? File.ReadAllBytes(thumbnailPath) : null;
        }

        public void SaveDocument(string fileName, string destinationFilePath)
        {
            File.Copy(DocumentPath(fileName), destinationFilePath, true);
        }

        /// <summary>
        /// Names come from the backup file, so one that leads outside the Documents folder is refused.
        /// </summary>
        private string DocumentPath(string fileName)
        {
            var path = Path.GetFullPath(Path.Combine(documentsPath, fileName));
            if (Path.GetDirectoryName(path) != Path.GetFullPath(documentsPath))
                throw new System.ApplicationException("Backup Corrupt. File: " + fileName + " is not inside " + documentsPath + ".");
            return path;
        }
    }
}
