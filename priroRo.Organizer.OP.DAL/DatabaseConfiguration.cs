/*
 * Builds connection details for a LocalDB database file whose path comes from a configuration
 * object initialized once in the static constructor, and uses them to run migrations or check that
 * the database is reachable. ConnectionString makes sure the file's folder exists on every read,
 * then points a shared LocalDB instance at that file; ApplyLatestMigration and TestConnection both
 * go through it.
 */
namespace priroRo.Organizer.OP.DAL {
    using System.Data.Entity.Migrations.Infrastructure;

    using System.Data.Entity.Infrastructure;

    using System.Data.Entity.Migrations;

    using System.Data.SqlClient;

    using System.IO;

    using Common;

    public static class DatabaseConfiguration
    {
        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        private static priroRoOrganizerConfiguration Configuration { get; set; }

        /// <summary>
        /// Initializes the <see cref="DatabaseConfiguration"/> class.
        /// </summary>
        static DatabaseConfiguration()
        {
            Configuration = new priroRoOrganizerConfiguration();
            Configuration.Initialize();
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public static string ConnectionString
        {
            get
            {
                // The folder is checked on each read so attaching the file does not fail on a
                // missing directory; CreateDirectory also creates any missing parent folders.
                var path = Path.GetDirectoryName(Configuration.DATABASE_FILE);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // AttachDbFileName has LocalDB attach the file at DATABASE_FILE, appended as is.
                return @"Server=(LocalDB)\.\priroRoOrganizerShared; " +
                       @"Integrated Security=true ;" +
                       @"AttachDbFileName=" + Configuration.DATABASE_FILE;
            }
        }

        /// <summary>
        /// Gets the name of the provider.
        /// </summary>
        /// <value>The name of the provider.</value>
        public static string ProviderName
        {
            get { return "System.Data.SqlClient"; }
        }

        /// <summary>
        /// Applies the latest migration.
        /// </summary>
        public static void ApplyLatestMigration()
        {
            // The migrator targets this connection explicitly, and Update with no argument moves
            // the database to the latest migration.
            var migrator = new DbMigrator(new Migrations.Configuration
            {
                TargetDatabase = new DbConnectionInfo(ConnectionString, ProviderName),
            });
            migrator.Update();
        }

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public static bool TestConnection()
        {
            var builder = new SqlConnectionStringBuilder();
            builder.ConnectionString = ConnectionString;
            // Seconds; keeps an unreachable server from blocking long before false is returned.
            builder.ConnectTimeout = 5;

            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                try
                {
                    connection.Open();
                    return true;
                }
                catch
                {
                    // Any exception from Open yields false.
                    return false;
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }

}
