using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace priroRo.Organizer.OP.Backup
{
    /// <summary>
    /// Replaces the store (database and document folder) with the content of one backup.
    /// </summary>
    public class priroRoOrganizerRestore
    {
        private readonly IRestoreStorageProvider storageProvider;

        public priroRoOrganizerRestore(IRestoreStorageProvider storageProvider)
        {
            this.storageProvider = storageProvider;
        }

        /// <summary>
        /// Order matters: every backed-up document is checked before the store is emptied. Documents
        /// get fresh storage names; the latest version shares the document's file and older
        /// versions get copies named name_N.ext, as the server names them.
        /// </summary>
        public void Start(Action<string> reportProgress)
        {
            reportProgress?.Invoke("Starting Restore");
            var configuration = priroRoOrganizerConfiguration.Instance;

            BackupDataSet backupDataSet = new BackupDataSet();
            backupDataSet.ReadXml(new StringReader(storageProvider.GetDatabaseBackup()), XmlReadMode.ReadSchema);
            DataTable documents = backupDataSet.Tables["Documents"];
            DataTable versions = backupDataSet.Tables["DocumentVersions"];

            foreach (DataRow row in documents.Rows)
            {
                if (!storageProvider.DocumentExists((string)row["FileName"]))
                    throw new ApplicationException("Backup Corrupt. File: " + row["FileName"] + " not found.");
            }

            reportProgress?.Invoke("Restoring priroRo Organizer ...");
            using (var db = new priroRoOrganizerContext())
            {
                db.Database.Migrate();
                db.Logs.Clear();
                db.Users.Clear();
                db.DocumentVersions.Clear();
                db.Documents.Clear();
                db.Labels.Clear();
                db.LabelGroups.Clear();
                db.SaveChanges();
            }

            DirectoryInfo store = Directory.CreateDirectory(configuration.DocumentDirectoryPath);
            foreach (FileInfo file in store.GetFiles())
                file.Delete();
            foreach (DirectoryInfo subDirectory in store.GetDirectories())
                subDirectory.Delete(true);

            foreach (DataRow documentRow in documents.Rows)
            {
                reportProgress?.Invoke("Restoring: " + documentRow["FileName"]);
                string backupFileName = (string)documentRow["FileName"];
                string newFileName = Guid.NewGuid().ToString("N").ToUpperInvariant() + Path.GetExtension(backupFileName);
                string newPath = Path.Combine(store.FullName, newFileName);
                storageProvider.SaveDocument(backupFileName, newPath);
                byte[] thumbnail = storageProvider.GetDocumentThumbnail(backupFileName);
                if (thumbnail != null)
                    File.WriteAllBytes(newPath + Document.THUMBNAILEXT, thumbnail);
                documentRow["FileName"] = newFileName;
            }

            foreach (var documentVersions in versions.Rows.Cast<DataRow>().GroupBy(v => v["DocumentId"]))
            {
                string currentFileName = (string)documents.Select().Single(d => Equals(d["DocumentId"], documentVersions.Key))["FileName"];
                long latest = documentVersions.Max(v => Convert.ToInt64(v["Version"]));
                foreach (DataRow versionRow in documentVersions)
                {
                    if (Convert.ToInt64(versionRow["Version"]) == latest)
                    {
                        versionRow["FileName"] = currentFileName;
                        continue;
                    }
                    string versionFileName = Path.GetFileNameWithoutExtension(currentFileName) + "_" + versionRow["Version"] + Path.GetExtension(currentFileName);
                    storageProvider.SaveDocument((string)versionRow["FileName"], Path.Combine(store.FullName, versionFileName));
                    versionRow["FileName"] = versionFileName;
                }
            }

            reportProgress?.Invoke("Restoring database...");
            InsertDatabaseTables(backupDataSet);
        }

        private static void InsertDatabaseTables(BackupDataSet backupDataSet)
        {
            using (var db = new priroRoOrganizerContext())
            {
                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var tableName in BackupDataSet.DatabaseTables)
                    {
                        DataTable table = backupDataSet.Tables[tableName];
                        if (table == null)
                            continue;
                        var columns = table.Columns.Cast<DataColumn>().ToList();
                        foreach (DataRow row in table.Rows)
                        {
                            using (var command = connection.CreateCommand())
                            {
                                command.Transaction = transaction;
                                command.CommandText = string.Format("INSERT INTO \"{0}\" ({1}) VALUES ({2})", tableName,
                                    string.Join(", ", columns.Select(c => "\"" + c.ColumnName + "\"")),
                                    string.Join(", ", columns.Select((c, i) => "@p" + i)));
                                for (int i = 0; i < columns.Count; i++)
                                {
                                    var parameter = command.CreateParameter();
                                    parameter.ParameterName = "@p" + i;
                                    parameter.Value = row[columns[i]];
                                    command.Parameters.Add(parameter);
                                }
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
        }
    }
}
