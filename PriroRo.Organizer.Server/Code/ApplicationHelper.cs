/*
 * Static helpers shared by the server UI for launching URLs, choosing a window to own dialogs,
 * locating the all-users data folder, building the net.tcp document service host and checking
 * registration code format. ConnectionString supplies the database string, falling back to a
 * built-in value when the setting is blank. CheckDatabase opens a connection with that string and
 * reports failure to the user itself, so callers only act on the returned bool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using GalaSoft.MvvmLight.Command;
using priroRo.Organizer.Backup;
using PriroRo.Organizer.Server.BackupService;
using priroRo.Organizer.Restore;

using System.Data.SqlClient;

namespace PriroRo.Organizer.Server.Code
{
    public static class ApplicationHelper
    {
        public static void OpenUrl(string Url)
        {
            // Any failure from Process.Start is swallowed, so a bad URL or a missing handler
            // leaves the caller unaware, and the finally block always restores the cursor.
            try
            {
                Mouse.OverrideCursor = Cursors.AppStarting;
                Process.Start(Url);
            }
            catch (Exception)
            {
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Returns the first window in the application's list that reports IsActive, or the main
        /// window when none is active, for example while the app is in the background.
        /// </summary>
        public static Window GetActiveWindow()
        {
            foreach (Window window in App.Current.Windows)
            {
                if (window.IsActive)
                    return window;
            }
            return App.Current.MainWindow;
        }

        public static string DataPath
        {
            get        
            {
                // Resolves to the all-users application data folder plus
                // priroRoOrganizer\PriroRo.Organizer.Server; the license code reads license files
                // from this folder and creates it when needed.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRoOrganizer", "PriroRo.Organizer.Server");
            }
        }

        /// <summary>
        /// The document service at net.tcp://{IP}:{Port}/DocumentService, with its one endpoint
        /// (no configuration file names one).
        /// </summary>
        public static System.ServiceModel.ServiceHost CreateDocumentServiceHost(string ipAddress, string port)
        {
            var host = new System.ServiceModel.ServiceHost(typeof(PriroRo.Organizer.ServiceLibrary.priroRoService), new Uri("net.tcp://" + ipAddress + ":" + port + "/DocumentService"));
            // The empty relative address places the endpoint at the base address; the binding uses
            // SecurityMode.None and raises the received-message limit to int.MaxValue so large
            // documents fit in one message.
            host.AddServiceEndpoint(typeof(PriroRo.Organizer.ServiceLibrary.IeDocService),
                new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, "");
            return host;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool isRegistrationCode(string registrationCode)
        {
            // A null argument fails here at Trim with NullReferenceException, while
            // whitespace-only input reaches the blank check and throws ArgumentNullException.
            registrationCode = registrationCode.Trim();
            if (string.IsNullOrWhiteSpace(registrationCode))
            {
                throw new ArgumentNullException("Registration code is empty!");
            }
            else
            {
                // Matches an optional leading run of uppercase letters or digits, then
                // hyphen-separated groups of four, an optional repeatable group of four, four
                // more, and finally two characters plus one trailing digit; lowercase never
                // matches. For example "AB-1234-ABCD-WXYZ-QR7" matches.
                string pattern = @"^([A-Z0-9]+)*-([A-Z0-9]{4})-([A-Z0-9]{4})*-([A-Z0-9]{4})-([A-Z0-9]{2})\d$";
                Regex rg = new Regex(pattern);
                if (rg.IsMatch(registrationCode))
                {
                    return true;
                }
                return false;
            }
        }

        public static string ConnectionString
        {
            get
            {
                // A blank or whitespace setting falls back to a built-in string that uses
                // integrated Windows security against a named local SQL Server instance.
                if (string.IsNullOrWhiteSpace(Properties.Settings.Default.ConnectionString))
                {
                    return @"Data Source=.\SPECTRUM;Initial Catalog=PriroRoOrganizer;Integrated Security=True";
                }
                else
                {
                    return Properties.Settings.Default.ConnectionString;
                }
            }
        }

        public static bool CheckDatabase()
        {
            try
            {
                // Opening and closing a connection is the whole test; any exception, whether from
                // a malformed string or an unreachable server, becomes an error dialog and a false
                // result.
                using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
                {
                    sqlConn.Open();
                    sqlConn.Close();
                }
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to connect to database! Please ensure that database server is up and running and also check database connection string in .config file.", "priroRo Organizer - Unable to connect to database!", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }
}
