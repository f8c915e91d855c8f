/*
 * Rebuilds the document store and database from a backup. Start reads the server settings file for
 * the storage path and connection string, and checks that each document listed in the backup XML
 * exists in the Documents folder beside it. It then empties the storage folder and recreates the
 * schema from an embedded SQL script. Finally it writes categories, tags, documents (inserted and
 * indexed through priroRoService), versions, document tags, users and tag users. GetBackupFilePath
 * keeps each backup file name inside the Documents folder, and ExecuteSql runs scripts split on GO
 * lines over the masterConnection field, opening and closing it on every call.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Reflection;
using PriroRo.Organizer.ServiceLibrary;
using PriroRo.Organizer.Entities;
using priroRo.Organizer.Backup;
using priroRo.Organizer.Backup.BackupDataSetTableAdapters;
using CategoriesTableAdapter = priroRo.Organizer.Backup.BackupDataSetTableAdapters.CategoriesTableAdapter;
using DocumentVersionsTableAdapter = priroRo.Organizer.Backup.BackupDataSetTableAdapters.DocumentVersionsTableAdapter;
using DocumentTagsTableAdapter = priroRo.Organizer.Backup.BackupDataSetTableAdapters.DocumentTagsTableAdapter;
using TagsTableAdapter = priroRo.Organizer.Backup.BackupDataSetTableAdapters.TagsTableAdapter;
using UsersTableAdapter = priroRo.Organizer.Backup.BackupDataSetTableAdapters.UsersTableAdapter;
using TagUsersTableAdapter = priroRo.Organizer.Backup.BackupDataSetTableAdapters.TagUsersTableAdapter;

namespace priroRo.Organizer.Restore
{
    public class Restore
    {

        private readonly String restoreFileName;
        private SqlConnection masterConnection = new SqlConnection();
        /// <summary>
        /// Fallback used when the settings file's ConnectionString element is empty or whitespace;
        /// Start may overwrite it, and ExecuteSql and the table adapters read it afterwards.
        /// </summary>
        private String            connectionString = @"Data Source=.\SQLExpress;Initial Catalog=priroRoDB;Integrated Security=True";

        public String ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        public Restore(String restoreFileName)
        {
            this.restoreFileName = restoreFileName;
        }
        
        /// <summary>
        /// reportProgress may be null, in which case every message is skipped. Throws if the
        /// settings file is missing, a listed document file is absent, or a file name resolves
        /// outside Documents. The main document files are checked before anything in storage is
        /// deleted.
        /// </summary>
        public void Start(Action<String> reportProgress)
        {
            //Set up required directories and databases
            if (reportProgress != null)
                reportProgress.Invoke("Starting Restore");

            if (reportProgress != null)
                reportProgress.Invoke("Locating priroRo Organizer Business Edition...");

            String localStorePath;
            
            //Get the directory where documents are stored
            String fileNameServerSetting = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "priroRo LLC\\priroRo Organizer Server\\PriroRo.Organizer.Server.settings");
            
            if (!File.Exists(fileNameServerSetting))
            {
                throw new Exception( "Unable to find priroRo Organizer Business Server Settings File." );
            }
            
            var xml = XElement.Load(fileNameServerSetting);
            // Single throws unless the root has exactly one LocalPath child; ConnectionString
            // below is read the same way.
            var localPathElement = xml.Elements("LocalPath").Single();
            localStorePath = localPathElement.Value;
            if (! Directory.Exists(localStorePath))
            {
                Directory.CreateDirectory(localStorePath);
            }

            // Handed to priroRoService through ServiceSettings, and set before that service is
            // created further down.
            ServiceSettings.LocalPath = localStorePath;

            var connectionElement = xml.Elements("ConnectionString").Single();
            String connectionStringSetting = connectionElement.Value;
            if (!String.IsNullOrWhiteSpace(connectionStringSetting))
                connectionString = connectionStringSetting;
            // The service that inserts and indexes the documents reads the same database.
            ServiceSettings.DBConnectionString = connectionString;

            if (reportProgress != null)
                reportProgress.Invoke("Restoring priroRo Organizer Business Edition ...");

            //Do restore
            String backupPath = restoreFileName;
            // The backup is the XML file with a Documents folder next to it; for example,
            // C:\Backups\b.xml expects its files in C:\Backups\Documents.
            var backupDirectory = Path.GetDirectoryName(backupPath);
            var documentsDirectory = Path.Combine(backupDirectory, "Documents");
            BackupDataSet backupDataSet = new BackupDataSet();
            backupDataSet.ReadXml(backupPath);
            
            // Only each document's main file is checked here; thumbnails and older version files
            // are not.
            foreach( var row in backupDataSet.Documents )
            {
                if (! File.Exists(GetBackupFilePath(documentsDirectory, row.FileName)))
                {
                    throw new ApplicationException("Backup Corrupt. File: " + documentsDirectory + Path.DirectorySeparatorChar + row.FileName + " not found.");
                }
            }

            //Prepare files for and restore Document Data
            {
                // Everything in the storage folder is removed, including any subfolder such as an
                // existing search index.
                DirectoryInfo di = new DirectoryInfo(localStorePath);
                //Delete All Files in Document Path
                {
                    foreach (System.IO.FileInfo file in di.GetFiles())
                        file.Delete();
                    foreach (System.IO.DirectoryInfo subDirectory in di.GetDirectories())
                        subDirectory.Delete(true);
                }

                // Recreated empty because the deletion above removed it.
                System.IO.Directory.CreateDirectory( Path.Combine(localStorePath,"_Search-Index-Do-Not-Delete"));

                // The embedded script runs against connectionString, so the adapters below write
                // into the freshly created schema.
                CreateEmptyDatabase();

                {
                    SqlConnection connection = new SqlConnection();
                    connection.ConnectionString = ConnectionString;

                    // Rows loaded by ReadXml are in the Added state, so each adapter Update
                    // inserts them.
                    CategoriesTableAdapter categoryDA = new CategoriesTableAdapter() { Connection = connection };
                    categoryDA.Update(backupDataSet.Categories);

                    var tagDA = new TagsTableAdapter() { Connection = connection };
                    tagDA.Update(backupDataSet.Tags);

                    priroRoService documentService = new priroRoService();
                    documentService.IsSystemInstance = true;

                    foreach (var documentsRow in backupDataSet.Documents)
                    {
                        if (reportProgress != null)
                            reportProgress.Invoke("Restoring: " + documentsRow.FileName);

                        var thumbNailPath = GetBackupFilePath(documentsDirectory, documentsRow.FileName + ".thumb");

                        // The document keeps its backup ID and derived PriroRo ID but gets a new
                        // storage name with the original extension; for example, report.pdf
                        // becomes a 32-character hex name ending in .pdf.
                        Document d = new Document();
                        d.ID = documentsRow.ID;
                        d.PriroRoID = RestoreHelpers.GetPriroroIdFromGuid(d.ID);
                        var newFileName = RestoreHelpers.GenerateDocumentStorageName();
                        newFileName = newFileName + Path.GetExtension(documentsRow.FileName);
                        
                        var newPathName = Path.Combine(localStorePath, newFileName);
                        var backupPathName = GetBackupFilePath(documentsDirectory, documentsRow.FileName);

                        d.FileName = newFileName;
                        d.DateImported = documentsRow.DateImported;
                        if (!documentsRow.IsCommentsNull())
                            d.Comments = documentsRow.Comments;
                        if (!documentsRow.IsNameNull())
                            d.Name = documentsRow.Name;

                        File.Copy(backupPathName, newPathName);
                        File.SetAttributes(newPathName, FileAttributes.Normal);
                        // The dataset row is rewritten with the new name so the version loop can
                        // find each document's current file.
                        documentsRow.FileName = newFileName;

                        // The thumbnail is optional: it is read from the backup file name plus
                        // .thumb and skipped when absent.
                        if (File.Exists(thumbNailPath))
                            d.Thumbnail = File.ReadAllBytes(thumbNailPath);

                        documentService.Insert(d);

                        documentService.AddSearchIndex(d.ID);
                    }

                    // Clears version rows left after schema creation before the backup's versions
                    // go in; skipped when the backup has none.
                    if (backupDataSet.DocumentVersions.Count > 0)
                        ExecuteSql("DELETE FROM [DocumentVersions]");

                    var dvTa = new DocumentVersionsTableAdapter();
                    dvTa.Connection = connection;

                    foreach (var docVer in backupDataSet.DocumentVersions)
                    {
                        // Single throws if a version's ID matches no document or more than one.
                        var currentFileName = backupDataSet.Documents.Single(d => d.ID == docVer.ID).FileName;
                        // Only the highest version number of each document reuses the restored
                        // main file. For example, with versions 1, 2 and 3, version 3 points at
                        // the main file, while versions 1 and 2 are copied from the backup as
                        // NAME_1.ext and NAME_2.ext. This query rescans all versions for every
                        // row.
                        if (docVer.Version == backupDataSet.DocumentVersions.Where(d => d.ID == docVer.ID).OrderByDescending(d => d.Version).First().Version)
                        {
                            //Latest Version
                            docVer.FileName = currentFileName;
                        }
                        else
                        {
                            var oldPathName = GetBackupFilePath(documentsDirectory, docVer.FileName);
                            docVer.FileName = Path.GetFileNameWithoutExtension(currentFileName) + "_" + docVer.Version + Path.GetExtension(currentFileName);
                            var newPathName = Path.Combine(localStorePath, docVer.FileName);
                            File.Copy(oldPathName, newPathName);
                            File.SetAttributes(newPathName, FileAttributes.Normal);
                        }

                        // Each version row is written as soon as its file is in place.
                        dvTa.Update(docVer);

                    }

                    var dtTa = new DocumentTagsTableAdapter();
                    dtTa.Connection = connection;
                    dtTa.Update(backupDataSet.DocumentTags);

                    var userTa = new UsersTableAdapter();
                    userTa.Connection = connection;
                    userTa.Update(backupDataSet.Users);

                    var tagUsersTa = new TagUsersTableAdapter();
                    tagUsersTa.Connection = connection;
                    tagUsersTa.Update(backupDataSet.TagUsers);
                }
            }
        }


        /// <summary>
        /// Resolves fileName against directory and throws when the result lies outside it; for
        /// example, ..\x.pdf resolves above Documents and is rejected. The appended separator stops
        /// a sibling such as DocumentsOld from passing the prefix test, and the comparison ignores
        /// case.
        /// </summary>
        private static String GetBackupFilePath(String directory, String fileName)
        {
            var basePath = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new ApplicationException("Backup Corrupt. File: " + fileName + " is not inside " + directory + ".");
            return fullPath;
        }

        /// <summary>
        /// The resource name is the namespace prefix plus Name; for example, SQL.txt becomes
        /// priroRo.Organizer.Restore.SQL.txt.
        /// </summary>
        private String GetSql(String Name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            Stream stream = assembly.GetManifestResourceStream("priroRo.Organizer.Restore." + Name);

            using StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Empty fragments, such as the one before a GO on the first line, are skipped; the others
        /// run in order on the same command.
        /// </summary>
        private static void ExecuteSqlExtracted(String[] SqlLine, SqlCommand cmd)
        {
            foreach (String SQLCommand in SqlLine)
            {
                if (SQLCommand.Length > 0)
                {
                    cmd.CommandText = SQLCommand;
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void ExecuteSql(String Sql)
        {
            // A GO at the start of any line, in any case, ends a batch; whatever follows GO on
            // that line starts the next fragment.
            Regex regex = new Regex("^GO", 
                                         RegexOptions.IgnoreCase | RegexOptions.Multiline);
            String[] SqlLine = regex.Split(Sql);
            
            SqlCommand cmd = masterConnection.CreateCommand();
            // The connection string is assigned on every call so a value changed in Start applies;
            // the finally block closes the connection even when a batch fails.
            masterConnection.ConnectionString = connectionString;
            cmd.Connection = masterConnection;
            cmd.Connection.Open();

            try
            {
                ExecuteSqlExtracted(SqlLine, cmd);
            }
            finally
            {
                cmd.Connection.Close();
            }
            
        }

        protected void CreateEmptyDatabase()
        {
            ExecuteSql(GetSql("SQL.txt"));
        }

    }
}
