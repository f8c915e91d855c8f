/*
 * During installation, connects to the server named by the masterConnectionString setting, checks
 * whether the priroRoDB database exists, and runs either an upgrade script or a creation script
 * embedded in the assembly as a manifest resource. GetSql reads a script, SplitBatches cuts it at
 * GO lines, and ExecuteSql runs each non-empty batch on the shared masterConnection field, which
 * is opened and closed around each use. Errors show a message box and are rethrown to the caller
 * of Install.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using DBCustomAction.My;

namespace DBCustomAction
{
    [RunInstaller(true)]
    public partial class VbDeployInstaller : Installer
    {

        //Installer overrides Dispose to clean up the 
        //component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        //NOTE: The following procedure is required by the Component Designer
        //It can be modified using the Component Designer.  Do not modify it
        //using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        public VbDeployInstaller()
        {
            // The connection starts without a connection string; each method that uses it assigns
            // one just before opening it.
            masterConnection = new SqlConnection();
            //This call is required by the Component Designer.
            InitializeComponent();

            //Add initialization code after the call to InitializeComponent
        }
        private string GetSql(string Name)
        {
            string filecontents;

            try
            {
                string myname = Assembly.GetExecutingAssembly().GetName().Name;
                var myAssembly = Assembly.GetExecutingAssembly();
                // The resource name is the assembly name, a dot, then Name; for an assembly named
                // DBCustomAction, GetSql("SQL.txt") looks up "DBCustomAction.SQL.txt".
                var myStream = myAssembly.GetManifestResourceStream(myname + "." + Name);
                using var mystreamReader = new StreamReader(myStream);

                filecontents = mystreamReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("In GetSQL: " + ex.Message);
                throw ex;
            }

            return filecontents;
        }

        private static void ExecuteSqlExtracted(string[] SqlLine, SqlCommand cmd)
        {
            foreach (string s in SqlLine)
            {
                // Splitting can produce empty pieces, for example when the script begins with GO,
                // so those are skipped.
                if (s.Length > 0)
                {
                    cmd.CommandText = s;
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static string[] SplitBatches(string Sql)
        {
            // Multiline makes ^ match at the start of every line, case-insensitively; "CREATE
            // TABLE t (a int)\nGO\nSELECT 1" splits into "CREATE TABLE t (a int)\n" and "\nSELECT
            // 1".
            Regex r = new Regex("^GO", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return r.Split(Sql);
        }

        private void ExecuteSql(string Sql)
        {
            string[] SqlLine = SplitBatches(Sql);

            var cmd = masterConnection.CreateCommand();
            // The shared connection must be closed here, because SqlConnection.Open throws on a
            // connection that is already open.
            masterConnection.ConnectionString = MySettingsProperty.Settings.masterConnectionString;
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

        protected void AddDBTable()
        {
            var cmd = masterConnection.CreateCommand();
            masterConnection.ConnectionString = MySettingsProperty.Settings.masterConnectionString;
            cmd.Connection = masterConnection;


            cmd.Connection.Open();
            try
            {

                cmd.CommandText = "SELECT COUNT(*) FROM sys.databases WHERE name = 'priroRoDB'";
                cmd.CommandType = CommandType.Text;
                int result = Conversions.ToInteger(cmd.ExecuteScalar());
                // Closed now because ExecuteSql reopens this same connection; closing it again in
                // the finally block is harmless.
                cmd.Connection.Close();



                // A count of 1 means the database already exists, so the upgrade script runs;
                // otherwise the creation script runs.
                if (result == 1)
                {
                    ExecuteSql(GetSql("SQLUpgrade.txt"));
                }

                else
                {
                    ExecuteSql(GetSql("SQL.txt"));
                }

            }
            catch (Exception ex)
            {
                Interaction.MsgBox("In exception handler: " + ex.Message);
                throw ex;
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Runs after the base installer steps; any exception from the database work propagates
            // out of Install.
            AddDBTable();
        }
    }
}
