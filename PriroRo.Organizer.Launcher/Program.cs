/*
 * Entry point for the launcher: Main hands the arguments to a single-instance application object
 * built on the Visual Basic application framework. On the first launch it upgrades the settings,
 * makes sure the data folder exists, marks the first run as done and runs the WPF App until it
 * exits. A later launch is redirected to the process already running, which brings its main window
 * forward and passes the new command line to App.ProcessArgs.
 */
using PriroRo.Organizer;
using PriroRo.Organizer.Code;
using PriroRo.Organizer.ViewModels;
using PriroRo.Organizer.Views;
using PriroRo.Organizer.Properties;
using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using PriroRo.Organizer.Library.Resources;
using PriroRo.Organizer.IDataAccess;
using Microsoft.Practices.Composite.Presentation.Events;


[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Client.Tests")]

namespace PriroRo
{
    /// <summary>
    /// Holds the entry point and the data-folder check used by the startup code below.
    /// </summary>
    class Program
    {
        //Main Entry Point

        [STAThread]
        static void Main(string[] args)
        {
            //Create new instance of PriroRo.Organizer.Launcher Single Instance Manager
            SingleInstanceManager singleApplication = new SingleInstanceManager();

            //Run the main program
            singleApplication.Run(args);
        }

        /// <summary>
        /// The data folder of the settings (the application data folder when none is set yet); a
        /// missing one is created on the first run only. False when it is missing on a later run.
        /// </summary>
        internal static bool PrepareDataFolder(out string dataPath)
        {
            //data path
            //check for data path setting, if not exist or empty, set data path to local appdata folder
            dataPath = null;

            // When the setting is empty or unset, the path defaults to the roaming
            // application-data folder and is saved, so later runs read the same path from
            // settings.
            if (Settings.Default.DataPath.IsNullOrEmpty())
            {
                dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "priroRo LLC", "priroRo Organizer Client");

                Settings.Default.DataPath = dataPath;
                Settings.Default.Save();
            }
            else
            {
                dataPath = Settings.Default.DataPath;
            }

            //validity check - if path doesn't exist - try to create it; if first run - create it, else show warning
            if (!Directory.Exists(dataPath))
            {
                // FirstRun stays true until a startup gets past this check and Initialize. For
                // example, a first run creates the folder and returns true, while a later run
                // whose folder was deleted returns false.
                if (Settings.Default.FirstRun)
                {
                    Directory.CreateDirectory(dataPath); //Create missing data directory
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// With IsSingleInstance set, a second launch does not start its own App; the framework raises
    /// OnStartupNextInstance in the first process instead.
    /// </summary>
    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        /// <summary>
        /// Null until the first instance's OnStartup creates it, which is why OnStartupNextInstance
        /// checks it.
        /// </summary>
        private App app;

        //Initialize NLog logging framework
        private NLog.Logger logger = LogManager.GetLogger("SingleInstanceManager");

        public SingleInstanceManager()
            : base()
        {
            this.IsSingleInstance = true;
            this.UnhandledException += SingleInstanceManager_UnhandledException;
        }

        /// <summary>
        /// Writes only the exception text to the same desktop report file that App uses,
        /// overwriting any earlier report.
        /// </summary>
        private void SingleInstanceManager_UnhandledException(object sender, Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
        {
            //Log the exception
            var folder = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            var filePath = folder + Path.DirectorySeparatorChar + "priroRo Organizer Error Report.txt";

            var error = e.Exception.ToString() + "\r\n" + "\r\n";
            logger.Error(error);
            File.WriteAllText(filePath, error);
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {

            // Upgrade copies user settings saved by a previous version of the application, and
            // Save persists them before they are read below.
            Settings.Default.Upgrade();
            Settings.Default.Save();

            string dataPath;
            // On a run that is not the first, a missing folder shows a message with its path and
            // stops before any window opens.
            if (!Program.PrepareDataFolder(out dataPath))
            {
                MessageBox.Show(string.Format(PriroRoOrganizerResources.DataDirectoryMissingErrorMessage, dataPath), PriroRoOrganizerResources.DataDirectoryMissingErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            if (!Initialize())
            {
                eventArgs.Cancel = true;
                return false;
            }
            // Cleared only after the checks pass, so a first start that fails still creates the
            // folder on the next try.
            Settings.Default.FirstRun = false;
            Settings.Default.Save();

            app = new App(); //Initialize the main application
            app.InitializeComponent();
            // Run blocks until the WPF application exits, and returning false afterwards tells the
            // framework not to run its own main form.
            app.Run();

            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
		    // Forwarded arguments are handled only once app exists; passing false for
		    // isFirstInstance marks them as coming from a later launch.
		    base.OnStartupNextInstance(eventArgs);

		    if (app != null)
		    {
		        app.Activate();
		        app.ProcessArgs(eventArgs.CommandLine.ToArray<string>(), false);
		    }
		}

        static bool Initialize()
        {
            return true;
        }

        private static readonly Version DBSchemaVersion = new Version("1.1.0.0");
    }

}

namespace PriroRo.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        /// <summary>
        /// Created on the first access to ResourceManager and reused after that.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null by default, in which case lookups use the current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PriroRo.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}
