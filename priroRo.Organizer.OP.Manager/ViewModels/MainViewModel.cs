/*
 * Shell conductor that chooses the first screen from the saved installation mode and the local
 * server's state. On activation, an unconfigured install, or a non-client install without the
 * server installed, gets the configure screen, and every other case goes through OpenHomeView. The
 * constructor subscribes to the event aggregator, so an ApplicationConfiguredMessage reruns that
 * choice once configuration finishes. Activation calls are not awaited, so the chosen screen
 * starts without these methods waiting on it.
 */
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Manager.Models;
using priroRo.Organizer.OP.Manager.Services;
using priroRo.Organizer.OP.Manager.Views;
using PostSharp.Patterns.Diagnostics;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class MainViewModel : Conductor<IScreen>, IHandle<ApplicationConfiguredMessage>
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;

        #endregion

        #region Constructor

        public MainViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            DisplayName = "priroRo Organizer Manager";
        }

        #endregion

        #region Properties

        [Log]
        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(3); }
        }

        #endregion

        #region Methods

        [Log]
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // MultiComputerClient is exempt from the server-installed check, so a configured
            // client always reaches OpenHomeView.
            if ((App.Configuration.InstallationMode == InstallationMode.NotConfigured) || ((App.Configuration.InstallationMode != InstallationMode.MultiComputerClient) && !priroRoOrganizerServer.IsInstalled))
            {
                var configureViewModel = IoC.Get<ConfigureViewModel>();
                ActivateItemAsync(configureViewModel);
                return;
            }

            OpenHomeView();
        }

        [Log]
        private void OpenHomeView()
        {
            // A client opens home with no server or database test, while other modes need the
            // server running and a new context able to connect.
            if ((App.Configuration.InstallationMode == InstallationMode.MultiComputerClient) || (priroRoOrganizerServer.IsRunning && new priroRoOrganizerContext().Database.CanConnect()))
            {
                var homeViewModel = IoC.Get<HomeViewModel>();
                ActivateItemAsync(homeViewModel);

                return;
            }

            // An installed but stopped server leads to the start-server screen. Falling through to
            // the last screen means the server runs but the database refused a connection, or the
            // server is not installed.
            if (priroRoOrganizerServer.IsInstalled && !priroRoOrganizerServer.IsRunning)
            {
                var startServerViewModel = IoC.Get<StartServerViewModel>();
                ActivateItemAsync(startServerViewModel);

                return;
            }

            var databaseUnavailableViewModel = IoC.Get<DatabaseUnavailableViewModel>();
            ActivateItemAsync(databaseUnavailableViewModel);
        }

        [Log]
        public void Support()
        {
            OpenUrl("http://www.docsvendor.example/support");
        }

        [Log]
        public static void OpenUrl(string Url)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.AppStarting;
                // UseShellExecute hands the URL to the shell's default handler, any exception is
                // caught and ignored, and finally always clears the cursor override.
                Process.Start(new ProcessStartInfo(Url) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #endregion

        [Log]
        public async Task HandleAsync(ApplicationConfiguredMessage message, CancellationToken cancellationToken)
        {
            OpenHomeView();
        }
    }
}
