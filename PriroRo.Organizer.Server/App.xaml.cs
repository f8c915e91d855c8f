/*
 * Handles uncaught exceptions on the UI dispatcher by appending machine details and the exception
 * text to a log file on the desktop, telling the user, and shutting the application down. The
 * class carries a license-provider attribute naming the AppLim provider type.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Threading;
using System.Runtime.ExceptionServices;
using System.ComponentModel;
using Microsoft.VisualBasic.Devices;
using PriroRo.Organizer.Server.Code;

using AppLim.NET;

namespace PriroRo.Organizer.Server
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    [LicenseProvider(typeof(AppLimLicenseProvider))]
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ComputerInfo ci = new ComputerInfo(); 
            // The log goes to the current user's desktop, and AppendAllText creates the file on
            // first use and appends on later crashes, so one file collects every report.
            string logFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + Path.DirectorySeparatorChar + "ServerDebug.log";
            string logData = "\r\nOS Type: " + ci.OSFullName +
                "\r\nOS Version: " + ci.OSVersion +
                "\r\nCulture: " + ci.InstalledUICulture.DisplayName + 
                "\r\nTotalMemory: " + ci.TotalPhysicalMemory + 
                "\r\nAvailableMemory: " + ci.AvailablePhysicalMemory + 
                "\r\n" + e.Exception.ToString() + "\r\n";
            File.AppendAllText(logFilePath, logData);
            MessageBox.Show("Oops! An unhandled exception occurred. Please report this as a bug. Log file generated on Desktop.", "priroRo Organizer Server - Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            // Shutdown is requested before the exception is marked handled; setting Handled stops
            // WPF from treating the exception as fatal, so the process exits through the normal
            // shutdown.
            App.Current.Shutdown();
            e.Handled = true;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }

        static private void FirstChanceHandler(object source, FirstChanceExceptionEventArgs e)
        {
        }
    }
}
