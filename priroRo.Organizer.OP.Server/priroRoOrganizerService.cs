/*
 * Runs the Windows service lifecycle and the Nancy startup hooks. Start sets the search paths and
 * JSON casing, deletes the marker file and hands the slow work to AfterStart on a background task,
 * so the service reports started at once. AfterStart migrates and seeds the SQLite database with
 * retries, then configures Hangfire storage, an hourly backup job, two single-worker job servers
 * and the dashboard, and writes the marker file last. Stop deletes the marker and disposes what
 * AfterStart created, through static fields the two share. Initialize, called by Nancy, adds gzip
 * compression plus error and per-request logging to the pipelines.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using priroRo.Organizer.OP.Backup;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.Search;
using priroRo.Organizer.OP.SQLiteDAL;
using PriroRo.Organizer.Lucene;
using priroRo.Organizer.Reporting.Clients;
using Hangfire;
using Hangfire.Storage.SQLite;
using Humanizer;
using Microsoft.EntityFrameworkCore;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Json;
using NLog;
using Owin;
using Polly;
using Startup = priroRo.Organizer.OP.Server.Startup;

namespace priroRo.Organizer.OP.Server
{
    /// <summary>
    /// Serves both as the Topshelf service object and as a Nancy IApplicationStartup; its state
    /// lives in static fields, so every instance sees the same job servers and dashboard.
    /// </summary>
    public class priroRoOrganizerService : IApplicationStartup
    {
        private static Logger logger = LogManager.GetLogger("Server");

        /// <summary>
        /// Set only by AfterStart on the background task; they stay null if Stop runs before
        /// AfterStart reaches them or if an earlier step throws, which is why Stop disposes them
        /// with ?.
        /// </summary>
        private static BackgroundJobServer searchIndexProcessor;
        private static BackgroundJobServer offSiteBackupProcessor;
        private static IDisposable dashboard;

        public bool Start()
        {
            // Stores the application data path under the AppDomain key DataDirectory before any
            // database work starts.
            AppDomain.CurrentDomain.SetData("DataDirectory", priroRoOrganizerConfiguration.Instance.ApplicationDataDirectoryPath);

            WPFClient.Start("00000000-0000-0000-0000-000000000000",
                                          Assembly.GetExecutingAssembly().GetName().Name,
                                          Assembly.GetExecutingAssembly().GetName().Version.ToString());

            logger.Info("Server Version: " + typeof(priroRoOrganizerService).Assembly.GetName().Version);

            logger.Info("Start Called.");

            // Set before Start returns, since the endpoint serves requests from then on, before
            // AfterStart has finished.
            // Configure Lucene Search
            AdvanceSearch.DocumentDirectory = Settings.RepositoryDirectory;
            AdvanceSearch.IndexDirectory = Settings.SearchIndexDirectory;

            // Configure Nancy
            JsonSettings.RetainCasing = true;

            // The marker is removed here and written again only at the end of AfterStart, so while
            // it is absent startup has not completed. A failed delete is ignored and startup goes
            // on with the old file in place.
            if(System.IO.File.Exists(Settings.MarkerFile))
            {
                try
                {
                    System.IO.File.Delete(Settings.MarkerFile);
                }
                catch { }
            }


            // AfterStart runs off the service-start thread so Start can return true at once; any
            // exception it throws is only logged, and the service keeps running with every later
            // step, the marker file included, skipped.
            Task.Factory.StartNew(() => 
            {
                try
                {
                    AfterStart();
                }
                catch(Exception ex)
                {
                    logger.Error(ex, "Error in AfterStart");
                }
            });


            logger.Info("Start Finished.");

            return true;
        }


        /// <summary>
        /// Order matters: the database is migrated and seeded before Hangfire starts, and the
        /// marker file is written only once every earlier step has succeeded, since an exception
        /// skips the remaining steps.
        /// </summary>
        public static void AfterStart()
        {
            logger.Info("AfterStart Called.");

            logger.Info("Applying Latest Database Migrations");
            // Only SqliteException (a busy or locked database) is retried: 6 retries 5 seconds
            // apart, so up to 7 attempts and about 30 seconds of waiting. Any other exception goes
            // straight to the caller.
            Policy
              .Handle<Microsoft.Data.Sqlite.SqliteException>()
              .WaitAndRetry(
                 retryCount: 6,
                 sleepDurationProvider: retryAttempt => 5.Seconds()
               )
              .Execute(() =>
              {
                  // A fresh context for each attempt, so a retry after a lock never reuses the
                  // context from the failed try.
                  using (var db = new priroRoOrganizerContext())
                  {
                      // Migrate runs before seeding so the label tables exist; if seeding throws
                      // SqliteException the whole block is retried, and Migrate then applies only
                      // migrations still pending.
                      db.Database.Migrate();

                      InitializeDatabase(db);
                  }
              });


            // Configure Hangfire
            logger.Info("Initiating Hangfire");
            // Hangfire polls its SQLite queue every second, so an enqueued job can wait up to
            // about a second before a worker picks it up.
            var options = new SQLiteStorageOptions
            {
                QueuePollInterval = TimeSpan.FromSeconds(1),
            };
            // Storage is set before the recurring job is registered and before any
            // BackgroundJobServer is created, because both use this global configuration.
            GlobalConfiguration.Configuration.UseSQLiteStorage(Settings.Configuration.HangfireDatabaseFilePath, options);
            // AddOrUpdate keys the job by "off-site-backup", so each restart replaces the same
            // hourly entry instead of adding a second one.
            RecurringJob.AddOrUpdate("off-site-backup", () => OffSiteBackup.Start(), Cron.Hourly);

            // A single worker on the search queue makes search-index jobs run one at a time.
            var primaryProcessorOptions = new BackgroundJobServerOptions
            {
                WorkerCount = 1,
                Queues = new[] { SearchIndexHelper.SEARCH_QUEUE }
            };

            searchIndexProcessor = new BackgroundJobServer(primaryProcessorOptions);

            // A separate server with its own single worker for backup_queue, so a long backup job
            // does not hold up search indexing, and the reverse.
            var secondaryProcessorOptions = new BackgroundJobServerOptions
            {
                WorkerCount = 1,
                Queues = new[] { "backup_queue" }
            };

            offSiteBackupProcessor = new BackgroundJobServer(secondaryProcessorOptions);

            logger.Info("Staring Hangfire Dashboard");
            // The dashboard is hosted by OWIN on port 5620, apart from the Nancy API on 5610; the
            // returned handle is kept so Stop can shut it down.
            dashboard = Microsoft.Owin.Hosting.WebApp.Start<Startup>(url: "http://localhost:5620");


            logger.Info("Writing Marker file.");
            // The marker file holds the assembly version; because it is written last, its presence
            // shows the server finished starting.
            System.IO.File.WriteAllText(Settings.MarkerFile, Assembly.GetExecutingAssembly().GetName().Version.ToString());

            logger.Info("AfterStart Finished");
        }


        /// <summary>
        /// Seeds the default label groups and labels once: if any LabelGroup row exists, nothing is
        /// added, so restarts never duplicate the defaults. Every row is added to the context and
        /// written in the single SaveChanges at the end.
        /// </summary>
        static void InitializeDatabase(priroRoOrganizerContext db)
        {
            if (db.LabelGroups.Any())
            {
                return;   // DB has been seeded
            }

            var docTypeGroup = new LabelGroup()
            {
                ID = Guid.NewGuid(),
                Name = "Document Types"
            };

            db.LabelGroups.Add(docTypeGroup);

            // Document type and year labels set AutoApply with a lowercase word; the bill labels
            // below leave both unset.
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFD2691E",
                Keyword = "Bill",
                LabelGroupId = docTypeGroup.LabelGroupId,
                AutoApply = true,
                AutoApplyWords = "bill"
            });


            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFDEB887",
                Keyword = "Receipt",
                LabelGroupId = docTypeGroup.LabelGroupId,
                AutoApply = true,
                AutoApplyWords = "receipt"
            });



            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFBA55D3",
                Keyword = "Invoice",
                LabelGroupId = docTypeGroup.LabelGroupId,
                AutoApply = true,
                AutoApplyWords = "invoice"
            });

            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF87CEFA",
                Keyword = "Statement",
                AutoApply = true,
                AutoApplyWords = "statement",
                LabelGroupId = docTypeGroup.LabelGroupId,
            });


            var yearGroup = new LabelGroup()
            {
                ID = Guid.NewGuid(),
                Name = "Years"
            };

            db.LabelGroups.Add(yearGroup);


            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFFF6347",
                Keyword = "2018",
                AutoApply = true,
                AutoApplyWords = "2018",
                LabelGroupId = yearGroup.LabelGroupId
            });


            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFEE82EE",
                Keyword = "2019",
                AutoApply = true,
                AutoApplyWords = "2019",
                LabelGroupId = yearGroup.LabelGroupId
            });

            var billGroup = new LabelGroup()
            {
                ID = Guid.NewGuid(),
                Name = "Bills"
            };

            db.LabelGroups.Add(billGroup);


            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFCD5C5C",
                Keyword = "Electric",
                LabelGroupId = billGroup.LabelGroupId
            });

            
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF000000",
                Keyword = "Gas",
                LabelGroupId = billGroup.LabelGroupId
            });

          
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF6B8E23",
                Keyword = "Phone",
                LabelGroupId = billGroup.LabelGroupId
            });

       
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF0000FF",
                Keyword = "Water",
                LabelGroupId = billGroup.LabelGroupId
            });


            var monthGroup = new LabelGroup()
            {
                ID = Guid.NewGuid(),
                Name = "Months"
            };
            db.LabelGroups.Add(monthGroup);


            // Month labels carry SortOrder 1 to 12 in calendar order; the other groups set no
            // SortOrder.
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF696969",
                Keyword = "January",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 1
            });

        
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF8B0000",
                Keyword = "February",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 2
            });


            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF9932CC",
                Keyword = "March",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 3
            });

            
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFFF1493",
                Keyword = "April",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 4
            });

           
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF7FFFD4",
                Keyword = "May",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 5
            });

            
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFFFD700",
                Keyword = "June",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 6
            });

            
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFFF0000",
                Keyword = "July",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 7
            });

            
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF006400",
                Keyword = "August",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 8,
            });

           
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFDC143C",
                Keyword = "September",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 9
            });

            
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF4B0082",
                Keyword = "October",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 10
            });

           
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFFF4500",
                Keyword = "November",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 11
            });

            
            db.Labels.Add(new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF1E90FF",
                Keyword = "December",
                LabelGroupId = monthGroup.LabelGroupId,
                SortOrder = 12
            });

            // Nothing reaches the database before this call; if it throws, none of the seed rows
            // are saved and the next start seeds again.
            db.SaveChanges();
        }
        

        /// <summary>
        /// Deletes the marker first, then disposes the two job servers and the dashboard;
        /// File.Delete does not throw when the file is already gone.
        /// </summary>
        public bool Stop()
        {
            logger.Info("Stop Called.");

            System.IO.File.Delete(Settings.MarkerFile);


            searchIndexProcessor?.Dispose();
            offSiteBackupProcessor?.Dispose();
            dashboard?.Dispose();

            return true;
        }

        /// <summary>
        /// Nancy calls this once at application startup; gzip is registered first, and both hooks
        /// go to the end of their pipelines so they run after handlers added earlier.
        /// </summary>
        public void Initialize(IPipelines pipelines)
        {
            logger.Info("Initialize Called.");

            GzipCompression.EnableGzipCompression(pipelines);

            pipelines.OnError.AddItemToEndOfPipeline((ctx, ex) => LogError(ctx, ex));
            pipelines.AfterRequest.AddItemToEndOfPipeline(ctx => LogHttpStatusCode(ctx));
        }


        private void LogHttpStatusCode(NancyContext context)
        {
            var method = context.Request == null ? string.Empty : context.Request.Method;
            var url = context.Request == null ? string.Empty : context.Request.Url.ToString();
            var statusCode = context.Response == null ? string.Empty : context.Response.StatusCode.ToString();

            var msg = string.Format("Request: {0} {1}, statuscode: {2}", method, url, statusCode);

            logger.Info(msg);
        }

        /// <summary>
        /// Uses the same message format as LogHttpStatusCode, but logs at error level with the
        /// exception and also sends it to WPFClient.ReportException, wrapped in an
        /// ApplicationException.
        /// </summary>
        private Response LogError(NancyContext context, Exception exception)
        {
            var method = context.Request == null ? string.Empty : context.Request.Method;
            var url = context.Request == null ? string.Empty : context.Request.Url.ToString();
            var statusCode = context.Response == null ? string.Empty : context.Response.StatusCode.ToString();

            var msg = string.Format("Request: {0} {1}, statuscode: {2}", method, url, statusCode);

            logger.Error(exception, msg);

            WPFClient.ReportException(new ApplicationException("priroRo Organizer On-Premise Server Exception: " + msg, exception));

            return null; // indicate the server should take control of the response
        }
    }
}
