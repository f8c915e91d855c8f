/*
 * Migrates data from one installation's folder and SQL Server Compact database into another
 * installation's repository folder and SQL Server database on the same machine. A confirmed click
 * on the button starts bw_DoWork on a background thread. The registry gives the source data folder
 * and database file, and an XML settings file gives the destination folder and connection string.
 * The destination's folders and tables are then emptied, four tables are bulk-copied,
 * DocumentVersions rows are added and the document files are copied. Each stage posts text that
 * bw_ProgressChanged appends, and bw_RunWorkerCompleted appends the outcome and re-enables the
 * button.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace DataMigrationWizard
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One worker serves every run; button1 stays disabled from the start of a run until
        /// bw_RunWorkerCompleted, so RunWorkerAsync is not called while the worker is still busy.
        /// </summary>
        BackgroundWorker bw = new BackgroundWorker();

        public MainWindow()
        {
            InitializeComponent();
            // ReportProgress throws InvalidOperationException unless this is true, and bw_DoWork
            // reports before and after every stage.
            bw.WorkerReportsProgress = true;
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs after bw_DoWork returns or throws; e.Error holds the exception that ended the run,
        /// so the first stage that rethrows decides which message follows its FAIL text.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.button1.IsEnabled = true;
            if (e.Error == null)
                this.progressTextBlock.Text += "Data Migration Completed Successfully.";
            else
                this.progressTextBlock.Text += "Data Migration unsuccessful. Error: " + e.Error.Message;
        } 

        /// <summary>
        /// The percentage is always 100 and is ignored; only the string in UserState is appended,
        /// so a stage name and its later OK or FAIL end up on one line.
        /// </summary>
        void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressTextBlock.Text += e.UserState;
        }

        /// <summary>
        /// Stages run in a fixed order, and each one catches its error, reports FAIL and rethrows
        /// it, which stops every later stage; docPath, edbPath, destPath and server are set by the
        /// first two stages and read by the rest.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            bw.ReportProgress(100, "Locating priroRo Organizer Home Edition...");

            string docPath, edbPath;
            const string settingsRegKeyName = @"Software\priroRo LLC\priroRo Organizer";
            try
            {
                // Holds the highest subkey name that parses as a Version; Version compares field
                // by field as numbers, so of subkeys "2.0", "10.1" and "Settings" it picks 10.1,
                // where plain string order would give "2.0".
                Version maxVersion = null;
                using (var rkh = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(settingsRegKeyName, false))
                {
                    if (rkh == null)
                        throw new Exception("Unable to find priroRo Organizer Home Edition Settings Registry Key");
                    foreach (var n in rkh.GetSubKeyNames())
                    {
                        // Names that Version cannot parse throw and are skipped by the empty
                        // catch.
                        try
                        {
                            var version = new Version(n);
                            if (maxVersion == null || version > maxVersion)
                                maxVersion = version;
                        }
                        catch
                        {
                        }
                    }
                }
                // CreateSubKey opens the newest version key, or creates it if it is absent. If the
                // key has no DataPath value, the cast gives null and this step fails before any
                // data is deleted.
                string path;
                using (var rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(settingsRegKeyName + @"\" + maxVersion))
                {
                    path = (string)rk.GetValue("DataPath");
                }
                // Fails the stage when no subkey parsed as a version or DataPath is empty; the
                // paths built next are not checked for existence here.
                if (maxVersion == null || string.IsNullOrEmpty(path))
                    throw new Exception("Unable to find priroRo Organizer Home Edition Data Path");
                
                // These are built from DataPath, e.g. "C:\Data" gives "C:\Data\Document Store" and
                // "C:\Data\priroRoOrganizerDatabase.eodb".
                docPath = path + @"\Document Store";
                edbPath = path + @"\priroRoOrganizerDatabase.eodb";
                bw.ReportProgress(100, "OK\r\n");
            }
            catch (Exception ex)
            {
                bw.ReportProgress(100, "FAIL\r\n");
                throw ex;
            }

            bw.ReportProgress(100, "Locating priroRo Organizer Business Edition...");

            // CommonApplicationData is the all-users data folder, so this path is the same for
            // every account on the machine.
            string serverSettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                "priroRo LLC", "priroRo Organizer Server", "PriroRo.Organizer.Server.settings");
            string destPath;
            XElement server;
            try
            {
                if (!File.Exists(serverSettingsFile))
                    throw new Exception("Unable to find priroRo Organizer Business Edition Server Settings File.");

                server = XElement.Load(serverSettingsFile);
                // If the root has no LocalPath element, local is null and reading Value throws,
                // which also ends this stage with FAIL.
                var local = server.Element("LocalPath");
                destPath = local.Value;
                if (!Directory.Exists(destPath))
                    throw new Exception("Unable to find priroRo Organizer Business Edition Server Document Repository.");

                bw.ReportProgress(100, "OK\r\n");
            }
            catch (Exception ex)
            {
                bw.ReportProgress(100, "FAIL\r\n");
                throw ex;                
            }

            bw.ReportProgress(100, "Deleting priroRo Organizer Business Edition data...");

            // Default used when the settings file's ConnectionString element is empty or
            // whitespace.
            var connectionString = @"Data Source=.\SQLExpress;Initial Catalog=priroRoDB;Integrated Security=True";
            // Single throws unless exactly one ConnectionString element exists; this line sits
            // outside any try, so that error reaches bw_RunWorkerCompleted without a FAIL being
            // reported.
            var cs = server.Elements("ConnectionString").Single();
            var str = cs.Value;
            if (!string.IsNullOrWhiteSpace(str))
                connectionString = str;

            try
            {
                // Only subdirectories of destPath are removed, each with its whole contents; files
                // lying directly in destPath stay.
                foreach (var dirToDel in Directory.GetDirectories(destPath))
                    Directory.Delete(dirToDel, true);

                using (var sqlCon = new SqlConnection(connectionString))
                {
                    sqlCon.Open();
                    // Each DELETE commits on its own with no transaction, so an error part way
                    // leaves the earlier tables already emptied and the folders already deleted.
                    var deleteCategories = new SqlCommand("Delete from Categories", sqlCon);
                    deleteCategories.ExecuteNonQuery();
                    var deleteTags = new SqlCommand("Delete from Tags", sqlCon);
                    deleteTags.ExecuteNonQuery();
                    var deleteDocuments = new SqlCommand("Delete from Documents", sqlCon);
                    deleteDocuments.ExecuteNonQuery();
                    var deleteDocumentTags = new SqlCommand("Delete from DocumentTags", sqlCon);
                    deleteDocumentTags.ExecuteNonQuery();
                }
                bw.ReportProgress(100, "OK\r\n");
            }
            catch (Exception ex)
            {
                bw.ReportProgress(100, "FAIL\r\n");
                throw ex;
            }

            bw.ReportProgress(100, "Transferring Database...");

            try
            {
                // max database size is in megabytes; edbPath is wrapped in single quotes inside
                // the string.
                string sqlCeConnectionString = @"Data Source='" + edbPath + "';max database size=4091";
                using (SqlCeConnection sqlCeCon = new SqlCeConnection(sqlCeConnectionString))
                {
                    sqlCeCon.Open();
                    // Each table gets its own pair of connections; with no ColumnMappings set,
                    // SqlBulkCopy maps columns by position, so each source table's columns must
                    // line up in order with the destination's.
                    SqlCeCommand sqlCeCom = new SqlCeCommand(@"SELECT * from Categories;", sqlCeCon);
                    var rdr = sqlCeCom.ExecuteReader();
                    using (SqlConnection sqlCon = new SqlConnection(connectionString))
                    {
                        sqlCon.Open();
                        using (var sqlbc = new SqlBulkCopy(sqlCon))
                        {
                            sqlbc.DestinationTableName = "Categories";
                            sqlbc.WriteToServer(rdr);
                        }
                    }
                }
                using (SqlCeConnection sqlCeCon = new SqlCeConnection(sqlCeConnectionString))
                {
                    sqlCeCon.Open();
                    SqlCeCommand sqlCeCom = new SqlCeCommand(@"SELECT * from Tags;", sqlCeCon);
                    var rdr = sqlCeCom.ExecuteReader();
                    using (SqlConnection sqlCon = new SqlConnection(connectionString))
                    {
                        sqlCon.Open();
                        using (var sqlbc = new SqlBulkCopy(sqlCon))
                        {
                            sqlbc.DestinationTableName = "Tags";
                            sqlbc.WriteToServer(rdr);
                        }
                    }
                }
                using (SqlCeConnection sqlCeCon = new SqlCeConnection(sqlCeConnectionString))
                {
                    sqlCeCon.Open();
                    SqlCeCommand sqlCeCom = new SqlCeCommand(@"SELECT * from Documents;", sqlCeCon);
                    var rdr = sqlCeCom.ExecuteReader();
                    using (SqlConnection sqlCon = new SqlConnection(connectionString))
                    {
                        sqlCon.Open();
                        using (var sqlbc = new SqlBulkCopy(sqlCon))
                        {
                            sqlbc.DestinationTableName = "Documents";
                            sqlbc.WriteToServer(rdr);
                        }
                    }
                }
                // Must run after Documents is copied, since it reads the server's Documents table:
                // every copied document gets one row with version 1, the current server time,
                // 'SYSTEM', its FileName and 'Original File'. The INSERT lists no columns, so
                // these values fill DocumentVersions' columns in table order.
                using (SqlConnection sqlCon = new SqlConnection(connectionString))
                {
                    sqlCon.Open();
                    var sqlCom = new SqlCommand(@"INSERT INTO DocumentVersions SELECT ID, 1, GETDATE(), 'SYSTEM', " +
                        "FileName, 'Original File' FROM Documents", sqlCon);
                    sqlCom.ExecuteNonQuery();
                }
                // DocumentTags is copied last, after Documents and Tags are filled.
                using (SqlCeConnection sqlCeCon = new SqlCeConnection(sqlCeConnectionString))
                {
                    sqlCeCon.Open();
                    SqlCeCommand sqlCeCom = new SqlCeCommand(@"SELECT * from DocumentTags;", sqlCeCon);
                    var rdr = sqlCeCom.ExecuteReader();
                    using (SqlConnection sqlCon = new SqlConnection(connectionString))
                    {
                        sqlCon.Open();
                        using (var sqlbc = new SqlBulkCopy(sqlCon))
                        {
                            sqlbc.DestinationTableName = "DocumentTags";
                            sqlbc.WriteToServer(rdr);
                        }
                    }
                }
                bw.ReportProgress(100, "OK\r\n");
            }
            catch (Exception ex)
            {
                bw.ReportProgress(100, "FAIL\r\n");
                throw ex;
            }

            bw.ReportProgress(100, "Transferring Files...");
            try
            {
                // Only files directly in docPath are copied, not its subfolders; with destPath
                // "D:\Repo", "C:\Data\Document Store\a.pdf" is copied to "D:\Repo\a.pdf".
                var sourceFiles = Directory.GetFiles(docPath);
                foreach (string sourceFile in sourceFiles)
                {
                    var destFile = Path.Combine(destPath, Path.GetFileName(sourceFile));
                    // destPath was already checked to exist in the second stage, so in the normal
                    // case this call creates nothing.
                    Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                    // Without the overwrite flag, a file of the same name already in destPath
                    // throws IOException and ends the stage with FAIL; files copied before it
                    // stay.
                    File.Copy(sourceFile, destFile);
                }
                bw.ReportProgress(100, "OK\r\n");
            }
            catch (Exception ex)
            {
                bw.ReportProgress(100, "FAIL\r\n");
                throw ex;
            }

        }

        /// <summary>
        /// Only a Yes answer starts a run; the button is disabled and the log cleared first, so
        /// each run's text starts empty.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Data Migration Process will delete all the current data stored in priroRo Organizer Business Edition installed on this computer. Do you want to continue?", 
                "Data Deletion Warning",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

            if (result == MessageBoxResult.Yes)
            {
                this.button1.IsEnabled = false;
                this.progressTextBlock.Text = "";
                bw.RunWorkerAsync();
            }
        }
    }
}
