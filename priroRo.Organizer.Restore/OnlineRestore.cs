using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.WindowsAzure.Storage.Blob;
using priroRo.Organizer.Backup;

namespace priroRo.Organizer.Restore
{
    /// <summary>
    /// A database backup in the online archive.
    /// </summary>
    public class AvailableBackup
    {
        public string Name { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    /// <summary>
    /// Lists the online backups of an archive account and restores one: the backup file and the
    /// documents it names are downloaded into a temporary folder laid out as a local backup, which
    /// Restore then restores.
    /// </summary>
    public class OnlineRestore
    {
        private readonly OnlineBackup archive;

        public OnlineRestore(string email, string password)
        {
            archive = new OnlineBackup(email, password);
        }

        /// <summary>
        /// The backup files (.eob) at the top of the account's container, newest first.
        /// </summary>
        public List<AvailableBackup> GetAvailableBackups()
        {
            return archive.OnlineBackupContainer.ListBlobs(null, false, BlobListingDetails.Metadata)
                .OfType<CloudBlockBlob>()
                .Where(blob => blob.Name.EndsWith(".eob", StringComparison.OrdinalIgnoreCase))
                .Select(blob => new AvailableBackup
                {
                    Name = blob.Name,
                    CreatedOn = blob.Metadata.ContainsKey("BackupTime")
                        ? DateTime.Parse(blob.Metadata["BackupTime"], CultureInfo.InvariantCulture)
                        : blob.Properties.LastModified.GetValueOrDefault().LocalDateTime
                })
                .OrderByDescending(backup => backup.CreatedOn)
                .ToList();
        }

        /// <summary>
        /// Downloads the backup file into the folder and the documents, versions and thumbnails it
        /// names into its Documents sub-folder; gives the backup file's path.
        /// </summary>
        public string Download(AvailableBackup backup, string folder, Action<int, string> reportProgress)
        {
            var container = archive.OnlineBackupContainer;
            var backupPath = Path.Combine(folder, Path.GetFileName(backup.Name));
            Directory.CreateDirectory(Path.Combine(folder, "Documents"));
            container.GetBlockBlobReference(backup.Name).DownloadToFile(backupPath, FileMode.Create);

            var dataSet = new BackupDataSet();
            dataSet.ReadXml(backupPath);
            var fileNames = dataSet.Documents.Select(d => d.FileName).Concat(dataSet.DocumentVersions.Select(v => v.FileName)).Distinct().ToList();
            for (int i = 0; i < fileNames.Count; i++)
            {
                if (reportProgress != null)
                    reportProgress((int)((float)(i + 1) / fileNames.Count * 100), "Downloading: " + fileNames[i]);
                container.GetBlockBlobReference("Documents/" + fileNames[i]).DownloadToFile(Path.Combine(folder, "Documents", fileNames[i]), FileMode.Create);
                var thumbnail = container.GetBlockBlobReference("Documents/" + fileNames[i] + ".thumb");
                if (thumbnail.Exists())
                    thumbnail.DownloadToFile(Path.Combine(folder, "Documents", fileNames[i] + ".thumb"), FileMode.Create);
            }
            return backupPath;
        }

        public void Start(AvailableBackup backup, Action<int, string> reportProgress)
        {
            var folder = Path.Combine(Path.GetTempPath(), "priroRoOrganizerRestore_" + Guid.NewGuid().ToString("N"));
            try
            {
                var backupPath = Download(backup, folder, reportProgress);
                new Restore(backupPath).Start(message => { if (reportProgress != null) reportProgress(100, message); });
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
