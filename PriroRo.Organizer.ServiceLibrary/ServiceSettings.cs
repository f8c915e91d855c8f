/*
 * Static settings for the organizer service: database connection string, versioning options and
 * the local document folder. Assigning LocalPath also points the search component at that folder
 * and at an index subfolder inside it. If that subfolder is missing, a background task rebuilds
 * the index from all stored documents while the setter returns at once. The entity connection
 * string properties wrap DBConnectionString in Entity Framework metadata, so it must be set before
 * either is read.
 */
using System.Linq;
using PriroRo.Organizer.Lucene;
using PriroRo.Organizer.IDataAccess;
using System.IO;
using System.Threading.Tasks;

namespace PriroRo.Organizer.ServiceLibrary
{
    public static class ServiceSettings
    {
        /// <summary>
        /// Subfolder of LocalPath holding the search index; its absence triggers a full reindex.
        /// </summary>
        public const string SEARCH_INDEX_FOLDER = "_Search-Index-Do-Not-Delete";
        static string localPath;

        public static string DBConnectionString { get; set; }

        public static bool VersioningEnabled { get; set; }

        public static int MaxNumberOfVersions { get; set; }

        public static string LocalPath
        {
            get { return localPath; }
            set
            {
                // The field is set first because the next lines read it back through the getter; a
                // null value makes Path.Combine throw after the field has already changed.
                localPath = value;
                AdvanceSearch.DocumentDirectory = LocalPath;

                AdvanceSearch.IndexDirectory = Path.Combine(LocalPath, SEARCH_INDEX_FOLDER);

                if (!Directory.Exists(AdvanceSearch.IndexDirectory)) //need to reindex
                {
                    Task.Factory.StartNew(() =>
                    {
                        priroRoService service = new priroRoService();
                        int count = service.Count();

                        if (count != 0)
                        {
                            // Splits the range from 0 to count into chunks of at most 1000; for
                            // 2500 documents the chunks are 0–1000, 1000–2000 and 2000–2500, each
                            // passed to GetAll as start and length.
                            var partitioner = System.Collections.Concurrent.Partitioner.Create(0, count, 1000);

                            foreach (var range in partitioner.GetDynamicPartitions())
                            {
                                foreach (var doc in service.GetAll(range.Item1, range.Item2 - range.Item1))
                                {
                                    // A document that fails to index is skipped so the rebuild
                                    // continues.
                                    try { service.AddSearchIndex(doc); }
                                    catch { }
                                }
                            }
                        }
                    })
                        .ContinueWith(t =>
                        {
                            // Runs only when the task faulted; reading Exception marks the failure
                            // as observed.
                            var error = t.Exception;
                        }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
                }
            }
        }

        public static string EntityConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(DBConnectionString))
                {
                    throw new System.Exception("DBConnectionString cannot be empty");
                }
                System.Data.EntityClient.EntityConnectionStringBuilder entityBuilder =
                    new System.Data.EntityClient.EntityConnectionStringBuilder();

                entityBuilder.Provider = "System.Data.SqlClient";
                entityBuilder.ProviderConnectionString = DBConnectionString;
                // The csdl and msl parts are read from embedded resources of the Model assembly.
                entityBuilder.Metadata = string.Format("res://{0}/PriroRoDBModel.csdl|PriroRoDBModel.SQLEXPR.ssdl|res://{0}/PriroRoDBModel.msl", 
                    "PriroRo.Organizer.Model, Culture=neutral, PublicKeyToken=null");
                return entityBuilder.ToString();
            }
        }

        public static string EntityConnectionStringEx
        {
            get
            {
                if (string.IsNullOrEmpty(DBConnectionString))
                {
                    throw new System.Exception("DBConnectionString cannot be empty");
                }
                System.Data.EntityClient.EntityConnectionStringBuilder entityBuilder =
                    new System.Data.EntityClient.EntityConnectionStringBuilder();

                entityBuilder.Provider = "System.Data.SqlClient";
                entityBuilder.ProviderConnectionString = DBConnectionString;
                // Same construction, but all three metadata parts are ServerDB resources in the
                // ServiceLibrary assembly.
                entityBuilder.Metadata = string.Format("res://{0}/ServerDB.csdl|res://{0}/ServerDB.ssdl|res://{0}/ServerDB.msl",
                    "PriroRo.Organizer.ServiceLibrary, Culture=neutral, PublicKeyToken=null");
                return entityBuilder.ToString();
            }
        }
    }
}
