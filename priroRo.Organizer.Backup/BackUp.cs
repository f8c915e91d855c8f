/*
 * Exports the organizer server's data to a backup folder. It reads the server settings XML for the
 * document store folder and a connection string, loads seven tables into a BackupDataSet, copies
 * each referenced file under a checksum-based name, and then writes the dataset as XML. BackUp
 * holds the target folder and connection string, and Start does all the work in one pass,
 * reporting progress through an optional callback. File names in the dataset rows are rewritten
 * before the XML is saved, so the saved XML refers to the backup copies, not to the store names. A
 * missing settings file, folder or stored file aborts the run with an exception.
 */
using System;
using System.Linq;
using System.IO;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Xml.Linq;


namespace priroRo.Organizer.Backup
{
    public class BackUp
    {
        private string backupPath;
        public string BackupPath
        {
            get { return backupPath; }
            set { backupPath = value; }
        }

        /// <summary>
        /// Used only when the settings file gives a blank connection string, because Start
        /// overwrites it with any non-blank value read from the settings.
        /// </summary>
        private string connectionString = @"Data Source=.\SQLExpress;Initial Catalog=priroRoDB;Integrated Security=True";
        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        public BackUp(string backupPath)
        {
            BackupPath = backupPath;
        }

        /// <summary>
        /// Steps run in a fixed order: settings are read and checked before BackupPath is
        /// validated, so a bad backup path is reported only after the settings load. reportProgress
        /// may be null.
        /// </summary>
        public void Start(Action<string> reportProgress)
        {
            if (reportProgress != null)
            {
                reportProgress.Invoke("Starting Backup");
            }

            if (reportProgress != null)
            {
                reportProgress.Invoke("Locating priroRo Organizer Business Edition...");
            }

            string documentStore;

            string settingsFile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"priroRo LLC\priroRo Organizer Server\PriroRo.Organizer.Server.settings"
                    );

            if (!File.Exists(settingsFile))
            {
                throw new Exception("Unable to find priroRo Organizer Business Edition Server Settings File.");
            }

            XElement root = XElement.Load(settingsFile);

            // Single throws unless the settings root has exactly one LocalPath element, and the
            // same holds for ConnectionString below.
            XElement localPath = root.Elements("LocalPath").Single();
            documentStore = localPath.Value;

            if (!Directory.Exists(documentStore))
            {
                throw new Exception("Unable to find priroRo Organizer Business Edition Server Document Repository.");
            }

            XElement connectionString = root.Elements("ConnectionString").Single();
            string connString = connectionString.Value;

            if (!string.IsNullOrWhiteSpace(connString))
            {
                // This also replaces any value the caller set through the ConnectionString
                // property.
                this.connectionString = connString;
            }

            if (reportProgress != null)
            {
                reportProgress.Invoke("Backing up priroRo Organizer Business Edition ...");
            }

            // The backup folder itself must already exist. Only its Documents subfolder is created
            // here.
            if (!Directory.Exists(BackupPath))
            {
                throw new Exception("Invalid Backup Path: " + BackupPath);
            }

            // The same timestamp goes into the BackupInformation row and the output file name, so
            // the two always match.
            DateTime currentTime = DateTime.Now;

            BackupDataSet dataSet = new BackupDataSet();

            dataSet.BackupInformation.AddBackupInformationRow(currentTime);

            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = ConnectionString;

            new BackupDataSetTableAdapters.CategoriesTableAdapter() { Connection = conn }.Fill(dataSet.Categories);
            new BackupDataSetTableAdapters.TagsTableAdapter() { Connection = conn }.Fill(dataSet.Tags);
            new BackupDataSetTableAdapters.DocumentsTableAdapter() { Connection = conn }.Fill(dataSet.Documents);
            new BackupDataSetTableAdapters.DocumentVersionsTableAdapter() { Connection = conn }.Fill(dataSet.DocumentVersions);
            new BackupDataSetTableAdapters.DocumentTagsTableAdapter() { Connection = conn }.Fill(dataSet.DocumentTags);
            new BackupDataSetTableAdapters.UsersTableAdapter() { Connection = conn }.Fill(dataSet.Users);
            new BackupDataSetTableAdapters.TagUsersTableAdapter() { Connection = conn }.Fill(dataSet.TagUsers);

            string documentsBackupPath = BackupPath + Path.DirectorySeparatorChar + "Documents";

            if (!Directory.Exists(documentsBackupPath))
            {
                Directory.CreateDirectory(documentsBackupPath);
            }

            // Each row's FileName becomes the file's checksum plus its original extension. Two
            // rows whose files have identical content therefore share one backup file.
            foreach (BackupDataSet.DocumentsRow documentRow in dataSet.Documents.ToList())
            {
                if (reportProgress != null)
                {
                    reportProgress.Invoke("Backing up: " + documentRow.FileName);
                }

                string filePath = Path.Combine(documentStore, documentRow.FileName);

                if (!File.Exists(filePath))
                {
                    throw new Exception("File missing in document store: " + filePath);
                }

                string newFileName = BackupHelpers.GetChecksum(filePath) + Path.GetExtension(filePath);

                documentRow.FileName = newFileName;

                string backupFilePath = Path.Combine(documentsBackupPath, newFileName);

                // An existing file of that name means the same content was already copied, by an
                // earlier row or an earlier run into this folder. In that case the copy and
                // thumbnail are skipped, but the row still gets the new name.
                if (!File.Exists(backupFilePath))
                {
                    File.Copy(filePath, backupFilePath);
                    File.SetAttributes(backupFilePath, FileAttributes.ReadOnly);

                    var thumbNailAdater = new BackupDataSetTableAdapters.DocumentsThumbnailsTableAdapter();
                    thumbNailAdater.Connection = conn;

                    var thumbNail = thumbNailAdater.GetDataByID(documentRow.ID);

                    // The thumbnail is saved beside the copy with ".thumb" appended. This happens
                    // only for current documents, not for versions.
                    File.WriteAllBytes(backupFilePath + ".thumb", thumbNail[0].Thumbnail);
                }
            }

            // Versions follow the same checksum naming and deduplication as documents, sharing the
            // same Documents folder.
            foreach (BackupDataSet.DocumentVersionsRow documentVersionRow in dataSet.DocumentVersions.ToList())
            {
                if (reportProgress != null)
                {
                    reportProgress.Invoke("Backing up: " + documentVersionRow.FileName);
                }

                string filePath = Path.Combine(documentStore, documentVersionRow.FileName);

                if (!File.Exists(filePath))
                {
                    throw new Exception("File missing in document store: " + filePath);
                }

                string newFileName = BackupHelpers.GetChecksum(filePath) + Path.GetExtension(filePath);

                documentVersionRow.FileName = newFileName;

                string backupFilePath = Path.Combine(documentsBackupPath, newFileName);

                if (!File.Exists(backupFilePath))
                {
                    File.Copy(filePath, backupFilePath);
                    File.SetAttributes(backupFilePath, FileAttributes.ReadOnly);
                }

            }

            if (reportProgress != null)
            {
                reportProgress.Invoke("Backing up database...");
            }

            // The name uses month, day, four-digit year, then 24-hour time from the captured
            // timestamp. Runs within the same second would target the same file.
            dataSet.WriteXml(BackupPath + Path.DirectorySeparatorChar + "priroRoOrganizerBackup_" + currentTime.ToString("MMddyyyy_HHmmss") + ".eobx");
        }
    }
}
