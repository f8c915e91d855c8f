using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace priroRo.Organizer.OP.Backup
{
    /// <summary>
    /// Performs one full backup per Start call into the storage given in the constructor: every
    /// document and version file under a checksum name (documents with their thumbnail), then the
    /// database as a BackupDataSet.
    /// </summary>
    public class priroRoOrganizerBackup
    {
        private readonly IBackupStorageProvider storageProvider;

        public priroRoOrganizerBackup(IBackupStorageProvider storageProvider)
        {
            this.storageProvider = storageProvider;
        }

        /// <summary>
        /// The callback may be null. The outcome is recorded in the settings: LastBackupCreated on
        /// success, LastBackupError on failure, which is then thrown on.
        /// </summary>
        public void Start(Action<string> reportProgress)
        {
            var configuration = priroRoOrganizerConfiguration.Instance;
            try
            {
                reportProgress?.Invoke("Starting Backup");

                DateTime currentTime = DateTime.Now;
                BackupDataSet dataSet = new BackupDataSet();
                dataSet.BackupInformation.AddBackupInformationRow(currentTime);
                FillDatabaseTables(dataSet);

                foreach (DataRow documentRow in dataSet.Tables["Documents"].Rows)
                {
                    reportProgress?.Invoke("Backing up: " + documentRow["FileName"]);
                    string filePath = Path.Combine(configuration.DocumentDirectoryPath, (string)documentRow["FileName"]);
                    string newFileName = SaveDocumentFile(filePath);
                    // The thumbnail goes with a newly stored file only; a file already in the
                    // storage brought its thumbnail the first time.
                    string thumbnailPath = filePath + Document.THUMBNAILEXT;
                    if (!storageProvider.FileExists(newFileName + Document.THUMBNAILEXT) && File.Exists(thumbnailPath))
                        storageProvider.SaveBytes(File.ReadAllBytes(thumbnailPath), newFileName + Document.THUMBNAILEXT);
                    documentRow["FileName"] = newFileName;
                }

                foreach (DataRow versionRow in dataSet.Tables["DocumentVersions"].Rows)
                {
                    reportProgress?.Invoke("Backing up: " + versionRow["FileName"]);
                    versionRow["FileName"] = SaveDocumentFile(Path.Combine(configuration.DocumentDirectoryPath, (string)versionRow["FileName"]));
                }

                reportProgress?.Invoke("Backing up database...");
                var databaseBackup = new StringWriter();
                dataSet.WriteXml(databaseBackup, XmlWriteMode.WriteSchema);
                storageProvider.SaveDatabaseBackup(databaseBackup.ToString(), "priroRoOrganizerBackup_" + currentTime.ToString("MMddyyyy_HHmmss") + ".eobx");

                configuration.LastBackupCreated = currentTime;
                configuration.LastBackupError = string.Empty;
                configuration.Write();
            }
            catch (Exception e)
            {
                configuration.LastBackupError = e.Message;
                configuration.Write();
                throw;
            }
        }

        /// <summary>
        /// Stores the file under its checksum and extension, so identical files are stored once.
        /// </summary>
        private string SaveDocumentFile(string filePath)
        {
            if (!File.Exists(filePath))
                throw new Exception("File missing in document store: " + filePath);

            string newFileName;
            using (var stream = File.OpenRead(filePath))
            using (var md5 = MD5.Create())
            {
                newFileName = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "") + Path.GetExtension(filePath);
            }
            if (!storageProvider.FileExists(newFileName))
                storageProvider.SaveFile(filePath, newFileName);
            return newFileName;
        }

        private static void FillDatabaseTables(BackupDataSet dataSet)
        {
            using (var db = new priroRoOrganizerContext())
            {
                var connection = db.Database.GetDbConnection();
                connection.Open();
                foreach (var table in BackupDataSet.DatabaseTables)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT * FROM \"" + table + "\"";
                        using (var reader = command.ExecuteReader())
                        {
                            dataSet.Tables.Add(table).Load(reader);
                        }
                    }
                }
            }
        }
    }
}
