using Azure.Storage.Blobs.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace priroRo.Organizer.OP.Backup
{
    /// <summary>
    /// A backup in the account's off-site container: documents and thumbnails under "Documents/",
    /// the database backup at the top with its time as metadata. Uploads stop when the account's
    /// storage limit would be exceeded.
    /// </summary>
    public class OffSiteBackupStorageProvider : IBackupStorageProvider
    {
        private const string DOCUMENTS = "Documents/";
        private readonly OffSiteBackupAccount account;
        private HashSet<string> uploadedDocuments;
        private long accountUsage;

        public OffSiteBackupStorageProvider(string userName, string password)
        {
            account = new OffSiteBackupAccount(userName, password);
        }

        private HashSet<string> UploadedDocuments
        {
            get
            {
                if (uploadedDocuments == null)
                {
                    uploadedDocuments = new HashSet<string>();
                    foreach (var blob in account.Container.GetBlobs(BlobTraits.None, BlobStates.None, DOCUMENTS, default))
                    {
                        uploadedDocuments.Add(blob.Name);
                        accountUsage += blob.Properties.ContentLength ?? 0;
                    }
                }
                return uploadedDocuments;
            }
        }

        public bool FileExists(string fileName)
        {
            return UploadedDocuments.Contains(DOCUMENTS + fileName);
        }

        public void SaveFile(string originalFilePath, string fileName)
        {
            using (var stream = File.OpenRead(originalFilePath))
            {
                Upload(DOCUMENTS + fileName, stream);
            }
        }

        public void SaveBytes(byte[] thumbnail, string thumbnailFileName)
        {
            Upload(DOCUMENTS + thumbnailFileName, new MemoryStream(thumbnail));
        }

        public void SaveDatabaseBackup(string databaseBackup, string databaseBackupFileName)
        {
            var blob = account.Container.GetBlobClient(databaseBackupFileName);
            blob.Upload(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(databaseBackup)), new BlobUploadOptions
            {
                Metadata = new Dictionary<string, string> { { "BackupTime", DateTime.Now.ToString("o", CultureInfo.InvariantCulture) } }
            });
        }

        private void Upload(string blobName, Stream content)
        {
            if (UploadedDocuments.Contains(blobName))
                return;
            if (accountUsage + content.Length > account.AccountLimit)
                throw new Exception("You have exceeded the storage capacity of your Backup plan. Please upgrade to a higher capacity Backup plan.");
            account.Container.GetBlobClient(blobName).Upload(content);
            uploadedDocuments.Add(blobName);
            accountUsage += content.Length;
        }
    }

    /// <summary>
    /// Reads one backup, named as the service lists it, from the account's off-site container.
    /// </summary>
    public class OffSiteRestoreStorageProvider : IRestoreStorageProvider
    {
        private const string DOCUMENTS = "Documents/";
        private readonly OffSiteBackupAccount account;
        private readonly string backupName;

        public OffSiteRestoreStorageProvider(string userName, string password, string backupName)
        {
            account = new OffSiteBackupAccount(userName, password);
            this.backupName = backupName;
        }

        public string GetDatabaseBackup()
        {
            return account.Container.GetBlobClient(backupName).DownloadContent().Value.Content.ToString();
        }

        public bool DocumentExists(string fileName)
        {
            return account.Container.GetBlobClient(DOCUMENTS + fileName).Exists().Value;
        }

        /// <summary>
        /// Null when the document was backed up without a thumbnail.
        /// </summary>
        public byte[] GetDocumentThumbnail(string fileName)
        {
            var blob = account.Container.GetBlobClient(DOCUMENTS + fileName + SQLiteDAL.Document.THUMBNAILEXT);
            return blob.Exists().Value ? blob.DownloadContent().Value.Content.ToArray() : null;
        }

        public void SaveDocument(string fileName, string destinationFilePath)
        {
            account.Container.GetBlobClient(DOCUMENTS + fileName).DownloadTo(destinationFilePath);
        }
    }
}
