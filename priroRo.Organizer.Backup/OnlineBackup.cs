/*
 * Backs up a local document server to Azure Blob Storage through a backup web service. Login posts
 * the credentials, and GetAzureToken then fetches the account limit, the container name and an
 * access token over the same HttpClient, whose cookie container carries cookies from the login
 * response into that request. OnlineBackupContainer turns the cached token into a container client
 * on every access. Start reads the server's settings file, lists the blobs already uploaded and
 * fills a BackupDataSet from SQL. It then uploads missing document and version files and the data
 * set as XML, and records success or the error in OnlineBackupSettings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using NLog;

namespace priroRo.Organizer.Backup
{
    public class OnlineBackup
    {
        public static Logger logger = LogManager.GetLogger("OnlineBackup");
        /// <summary>
        /// Both URLs are read through OnlineBackupSettings.Instance on each access, so a changed
        /// settings file takes effect on the next request.
        /// </summary>
        private static string BackupServiceUrl { get { return OnlineBackupSettings.Instance.BackupServiceUrl; } }
        /// <summary>
        /// The BlobEndpoint form lets CloudStorageAccount.Parse produce an account whose
        /// BlobEndpoint is the storage URL; no account key is included, so access comes only from
        /// the token.
        /// </summary>
        private static string AzureStorageConnectionString { get { return "BlobEndpoint=" + OnlineBackupSettings.Instance.BackupStorageUrl; } }
        private readonly HttpClient httpClient;

        /// <summary>
        /// Filled by GetAzureToken. The token is replaced on every refresh, while containerName and
        /// accountLimit are taken only from the first successful response and then kept for this
        /// object's lifetime.
        /// </summary>
        private string cachedAccessToken;
        private string containerName;
        private long accountLimit;
        /// <summary>
        /// MinValue marks that no token has been fetched yet, which forces the first call to log
        /// in.
        /// </summary>
        private DateTime lastTimeTokenRefreshed = DateTime.MinValue;
        /// <summary>
        /// Used unless the ConnectionString setter or a non-blank value in the server settings file
        /// replaces it.
        /// </summary>
        private string connectionString = @"Data Source=.\SQLExpress;Initial Catalog=priroRoDB;Integrated Security=True";

        public OnlineBackup(string email, string password)
        {
            Password = password;
            Email = email;
            var handler = new HttpClientHandler();
            var cookieContainer = new CookieContainer();
            handler.CookieContainer = cookieContainer;
            httpClient = new HttpClient(handler);
        }

        public string Email { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// Returns false when the response body is empty or contains the text errors anywhere. A
        /// non-success status makes EnsureSuccessStatusCode throw inside the continuation, and that
        /// surfaces from Wait as an AggregateException rather than as a false result.
        /// </summary>
        public bool Login()
        {
            string loginResponse = null;

            var loginContent = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "Email", Email },
                { "Password", Password },
            });
            // Wait blocks the calling thread until both the request and the body read finish, so
            // loginResponse is set before it is checked.
            httpClient.PostAsync(BackupServiceUrl + @"/account/jsonlogin", loginContent)
            .ContinueWith(task =>
            {
                HttpResponseMessage response = task.Result;
                response.EnsureSuccessStatusCode();
                response.Content.ReadAsStringAsync().ContinueWith(readTask =>
                {
                    loginResponse = readTask.Result;
                }).Wait();
            }).Wait();

            if (string.IsNullOrEmpty(loginResponse) || loginResponse.Contains("errors"))
                return false;
            else
                return true;
        }

        private string GetAzureToken()
        {
            // A token is reused for 30 minutes from the local time it was fetched. For example, a
            // token fetched at 10:00 is returned at 10:29, while a call at 10:31 logs in again and
            // fetches a new one.
            if (lastTimeTokenRefreshed == DateTime.MinValue || DateTime.Now.Subtract(lastTimeTokenRefreshed) > TimeSpan.FromMinutes(30))
            {
                // Cached token expired. Request new token from server

                if (Login())
                {
                    string tokenString = string.Empty;
                    httpClient.GetAsync(BackupServiceUrl + @"/api/access").ContinueWith(task =>
                    {
                        var response = task.Result;
                        response.EnsureSuccessStatusCode();

                        response.Content.ReadAsStringAsync().ContinueWith(readTask =>
                        {
                            tokenString = readTask.Result;
                        }).Wait();
                    }).Wait();

                    // The body is read as a comma-separated limit, container name and token, with
                    // any quotes stripped first. Fewer than three parts throw
                    // IndexOutOfRangeException, and a non-numeric limit throws FormatException.
                    string[] tokenParts = tokenString.Replace("\"", "").Split(',');

                    if (string.IsNullOrEmpty(containerName))
                    {
                        // Start compares this limit with sums of file lengths in bytes.
                        accountLimit = long.Parse(tokenParts[0]);
                        containerName = tokenParts[1];
                    }
                    cachedAccessToken = tokenParts[2];

                    // Set only after a successful parse, so a failed request leaves the old
                    // timestamp and the next call tries again.
                    lastTimeTokenRefreshed = DateTime.Now;
                }
                else
                    throw new Exception("Login Failure");
            }

            return cachedAccessToken;
        }

        /// <summary>
        /// Each get may refresh the token and builds a new client. Start reads this property for
        /// every blob, so a run lasting longer than 30 minutes gets a refreshed token.
        /// </summary>
        public CloudBlobContainer OnlineBackupContainer
        {
            get
            {
                string accessToken = GetAzureToken();

                // Connect to Azure Blob Storage, Get BlobClient and Container
                CloudStorageAccount account = CloudStorageAccount.Parse(AzureStorageConnectionString);

                // Blocks are uploaded one at a time. A file of up to 4 MiB (4,194,304 bytes) goes
                // up in a single request, while larger files are sent as blocks.
                CloudBlobContainer container =
                    new CloudBlobClient(account.BlobEndpoint, new StorageCredentials(accessToken))
                    {
                        DefaultRequestOptions = new BlobRequestOptions { ParallelOperationThreadCount = 1, SingleBlobUploadThresholdInBytes = 1024 * 1024 * 4 }
                    }.GetContainerReference(containerName);

                return container;
            }
        }

        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>
        /// reportProgress may be null; its first argument is a percentage from 0 to 100 and its
        /// second a status text. Any failure aborts the whole run, and blobs uploaded before the
        /// failure stay in the container.
        /// </summary>
        public void Start(Action<int, string> reportProgress)
        {
            // The server's own settings file, under the common application data folder, supplies
            // the document directory and the database connection string.
            string serverSettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRo LLC", "priroRo Organizer Server", "PriroRo.Organizer.Server.settings");

            try
            {
                if (reportProgress != null)
                    reportProgress(0, "Starting Backup");

                logger.Info("Starting Online Backup.");

                if (reportProgress != null)
                    reportProgress(0, "Locating priroRo Organizer Business Edition...");

                logger.Info("Locating priroRo Organizer Business Edition...");

                if (!File.Exists(serverSettingsPath))
                    throw new Exception("Unable to find priroRo Organizer Business Edition Server Settings File.");

                XElement settings = XElement.Load(serverSettingsPath);
                // Single throws when the file has no LocalPath element or more than one; the same
                // holds for ConnectionString below.
                XElement localPath = settings.Elements("LocalPath").Single();
                string docStore = localPath.Value;

                if (!Directory.Exists(docStore))
                    throw new Exception("Unable to find priroRo Organizer Business Edition Server Document Repository.");

                XElement connectionStringElement = settings.Elements("ConnectionString").Single();
                string cs = connectionStringElement.Value;

                // A blank value keeps the connection string already set on this object.
                if (!string.IsNullOrWhiteSpace(cs))
                    connectionString = cs;

                if (reportProgress != null)
                    reportProgress(0, "Retrieving names of documents already uploaded");

                logger.Info("Retrieving names of documents already uploaded");

                // Get list of documents already uploaded from current server
                CloudBlobDirectory documentsDir = OnlineBackupContainer.GetDirectoryReference("Documents");
                // uploadedDocs holds full blob names such as Documents/name, the same form as
                // blobUploadPath below, so the membership tests match. accountUsage sums the
                // length of every listed blob, including the .thumb blobs stored under the same
                // directory.
                List<string> uploadedDocs = new List<string>();
                long accountUsage = 0;
                foreach (IListBlobItem item in documentsDir.ListBlobs())
                {
                    var blob = (CloudBlockBlob)item;
                    uploadedDocs.Add(blob.Name);
                    accountUsage += blob.Properties.Length;
                }

                if (reportProgress != null)
                    reportProgress(0, "Backing up priroRo Organizer Business Edition ...");

                logger.Info("Backing up priroRo Organizer Business Edition ...");

                // One timestamp serves the backup row, the backup blob name and its metadata, so
                // all three agree.
                DateTime fileTime = DateTime.Now;

                // Create a backup file in the backup data store
                BackupDataSet backupDataSet = new BackupDataSet();
                backupDataSet.BackupInformation.AddBackupInformationRow(fileTime);

                SqlConnection connection = new SqlConnection();

                connection.ConnectionString = ConnectionString;

                logger.Info("Creating backup file");
                var categoryAdaptor = new BackupDataSetTableAdapters.CategoriesTableAdapter { Connection = connection };
                categoryAdaptor.Fill(backupDataSet.Categories);

                BackupDataSetTableAdapters.TagsTableAdapter tagAdaptor =
                    new BackupDataSetTableAdapters.TagsTableAdapter { Connection = connection };
                tagAdaptor.Fill(backupDataSet.Tags);

                var documentAdaptor = new BackupDataSetTableAdapters.DocumentsTableAdapter { Connection = connection };
                documentAdaptor.Fill(backupDataSet.Documents);

                var documentVersionAdaptor =
                    new BackupDataSetTableAdapters.DocumentVersionsTableAdapter { Connection = connection };
                documentVersionAdaptor.Fill(backupDataSet.DocumentVersions);

                var documentTagAdaptor = new BackupDataSetTableAdapters.DocumentTagsTableAdapter { Connection = connection };
                documentTagAdaptor.Fill(backupDataSet.DocumentTags);

                var usersAdaptor = new BackupDataSetTableAdapters.UsersTableAdapter { Connection = connection };
                usersAdaptor.Fill(backupDataSet.Users);

                var tagRoleAdaptor = new BackupDataSetTableAdapters.TagUsersTableAdapter { Connection = connection };
                tagRoleAdaptor.Fill(backupDataSet.TagUsers);


                // Upload all documents in the backup file to online store
                logger.Info("Starting upload of documents");
                // Documents and versions share one counter. For example, with 3 documents and 1
                // version the total is 4, and the first upload reports 25 percent. With no rows
                // neither loop runs, so the division is never reached.
                int totalPendingDocsVersions = backupDataSet.Documents.Count + backupDataSet.DocumentVersions.Count;
                int progressCounter = 0;
                foreach (BackupDataSet.DocumentsRow doc in backupDataSet.Documents.ToList())
                {
                    progressCounter++;
                    if (reportProgress != null)
                        reportProgress((int)(((float)progressCounter / totalPendingDocsVersions) * 100),
                                       string.Format("Uploading document {0} of {1}",
                                                     progressCounter, totalPendingDocsVersions));

                    logger.Info("Uploading document {0} of {1}", progressCounter, totalPendingDocsVersions);

                    string filePath = Path.Combine(docStore, doc.FileName);

                    if (File.Exists(filePath))
                    {
                        logger.Info("File to upload: " + filePath);

                        var fileInfo = new FileInfo(filePath);
                        // The row's FileName is replaced with the online name, so the XML written
                        // at the end names blobs rather than local files. This happens even when
                        // the blob already exists and the upload is skipped.
                        string onlineBackupFileName = BackupHelpers.GetOnlineBackupFileName(filePath);
                        doc.FileName = onlineBackupFileName;
                        string blobUploadPath = @"Documents/" + onlineBackupFileName;

                        logger.Info("Backup File Name: " + blobUploadPath);

                        // A name already present in the listing, or uploaded earlier in this run,
                        // is not uploaded again.
                        if (!uploadedDocs.Contains(blobUploadPath))
                        {
                            // The quota check runs before each new upload. For example, with 900
                            // bytes used, a 1,000-byte limit and a 150-byte file, the sum of 1,050
                            // exceeds the limit and the run stops.
                            if (accountUsage + fileInfo.Length > accountLimit)
                                throw new Exception("You have exceeded the storage capacity of your Backup plan. Please upgrade to a higher capacity Backup plan.");

                            logger.Info("File not uploaded before. Uploading now...");

                            CloudBlockBlob blob =
                                OnlineBackupContainer.GetBlockBlobReference(blobUploadPath);

                            logger.Info("Uploading file...");

                            blob.UploadFromFile(filePath);

                            logger.Info("File upload successful!");

                            // Both trackers are updated, so later rows with the same online name
                            // are skipped and the next quota check includes this file.
                            uploadedDocs.Add(blobUploadPath);
                            accountUsage += fileInfo.Length;

                            // Only documents, not versions, get a thumbnail blob. It is named
                            // after the document blob with .thumb appended and is uploaded only
                            // when the document itself was. thumb[0] throws when the query returns
                            // no row for this ID.
                            var thumbnailsAdaptor = new BackupDataSetTableAdapters.DocumentsThumbnailsTableAdapter { Connection = connection };

                            BackupDataSet.DocumentsThumbnailsDataTable thumb =
                                thumbnailsAdaptor.GetDataByID(doc.ID);
                            CloudBlockBlob thumbnailBlob =
                                OnlineBackupContainer.GetBlockBlobReference(blobUploadPath + ".thumb");
                            thumbnailBlob.UploadFromByteArray(thumb[0].Thumbnail, 0, thumb[0].Thumbnail.Length);
                        }
                    }
                    else
                        throw new Exception("File missing in document store: " + filePath);
                }

                // Versions repeat the document steps without thumbnails and continue the same
                // progress counter.
                foreach (BackupDataSet.DocumentVersionsRow version in backupDataSet.DocumentVersions.ToList())
                {
                    progressCounter++;
                    if (reportProgress != null)
                        reportProgress((int)(((float)progressCounter / totalPendingDocsVersions) * 100),
                                       string.Format("Uploading document {0} of {1}",
                                                     progressCounter, totalPendingDocsVersions));

                    logger.Info("Uploading document {0} of {1}", progressCounter, totalPendingDocsVersions);

                    string filePath = Path.Combine(docStore, version.FileName);

                    if (File.Exists(filePath))
                    {
                        logger.Info("File to upload: " + filePath);

                        var fileInfo = new FileInfo(filePath);
                        string onlineBackupFileName = BackupHelpers.GetOnlineBackupFileName(filePath);
                        version.FileName = onlineBackupFileName;
                        string blobUploadPath = @"Documents/" + onlineBackupFileName;

                        logger.Info("Backup File Name: " + blobUploadPath);

                        if (!uploadedDocs.Contains(blobUploadPath))
                        {
                            if (accountUsage + fileInfo.Length > accountLimit)
                                throw new Exception("You have exceeded the storage capacity of your Backup plan. Please upgrade to a higher capacity Backup plan.");

                            logger.Info("File not uploaded before. Uploading now...");

                            CloudBlockBlob blob =
                                OnlineBackupContainer.GetBlockBlobReference(blobUploadPath);

                            logger.Info("Uploading file...");

                            blob.UploadFromFile(filePath);

                            logger.Info("File upload successful!");

                            uploadedDocs.Add(blobUploadPath);
                            accountUsage += fileInfo.Length;
                        }
                    }
                    else
                        throw new Exception("File missing in document store: " + filePath);
                }

                // Upload Backup file to online store
                if (reportProgress != null)
                    reportProgress(100, "Backing up database...");

                logger.Info("Uploading backup file.");

                string tempFileName = Path.GetTempFileName();

                backupDataSet.WriteXml(tempFileName);

                // The name encodes local time as two-digit month and day, four-digit year, then
                // 24-hour hours, minutes and seconds, so it is unique only to the second.
                string backupFileName = "priroRoOrganizerBackup_" + fileTime.ToString("MMddyyyy_HHmmss") + ".eob";
                CloudBlockBlob backupBlob = OnlineBackupContainer.GetBlockBlobReference(backupFileName);
                // The metadata is set before the upload call so it is sent with the blob. The
                // invariant culture keeps its text the same whatever the machine's locale.
                backupBlob.Metadata["BackupTime"] = fileTime.ToString(CultureInfo.InvariantCulture);
                backupBlob.UploadFromFile(tempFileName);

                logger.Info("Backup file uploaded successfully.");

                BackupHelpers.DeleteNoException(tempFileName);

                // LastError is cleared only here, on success; a failed run never changes
                // LastSuccessfulRun.
                var onlineBackupSettings = OnlineBackupSettings.Instance;
                onlineBackupSettings.LastSuccessfulRun = DateTime.Now;
                onlineBackupSettings.LastError = string.Empty;
                onlineBackupSettings.Save();
            }
            catch (Exception e)
            {
                logger.Error(e, "Backup Error: ");

                // Only the message is stored, replacing any earlier error, before the exception is
                // rethrown to the caller.
                var onlineBackupSettings = OnlineBackupSettings.Instance;
                onlineBackupSettings.LastError = e.Message;
                onlineBackupSettings.Save();
                throw e;
            }
        }
    }
}
