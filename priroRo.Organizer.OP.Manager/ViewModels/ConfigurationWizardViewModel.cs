/*
 * A Caliburn.Micro conductor that walks the user through a setup wizard one screen at a time.
 * Activation resets the shared ConfigurationModel and shows the welcome screen. Each next message
 * then opens the screen for the first setting still missing: number of computers, storage
 * location, an administrator account, and finally the finalize screen. Opening the finalize screen
 * sets a busy flag that makes CanCloseAsync refuse to close until the finish message clears it.
 * The finish handler reports a configured event and closes with true, and cancel closes with
 * false.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Manager.Models;
using priroRo.Organizer.Reporting.Clients;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class ConfigurationWizardViewModel : Conductor<IScreen>, IHandle<ConfigurationWizardCancelMessage>, IHandle<ConfigurationWizardNextMessage>, IHandle<ConfigurationWizardFinishMessage>
    {

        /// <summary>
        /// Subscribing in the constructor is what routes the three wizard messages to the
        /// HandleAsync methods below.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// True from the moment the finalize screen is shown until the finish message arrives.
        /// </summary>
        private bool _isBusy;

        public ConfigurationWizardViewModel(IEventAggregator eventAggregator){

            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            DisplayName = "priroRo Organizer On-Premise Configuration Wizard";
        }


        #region Display Activation Methods

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            //It needs to be the first thing called or you will get the wrong number of computer message.
            IoC.Get<ConfigurationModel>().Reset();

            await base.OnActivateAsync(cancellationToken);

            var welcomeViewModel = IoC.Get<WelcomeViewModel>();
            ActivateItemAsync(welcomeViewModel);
        }

        #endregion

        #region Control Events
        public async Task HandleAsync(ConfigurationWizardNextMessage message, CancellationToken cancellationToken)
        {
            // Settings are checked in a fixed order. For example, with Computers set to Single and
            // a storage location chosen, the administrator branch fails on Computers and the
            // finalize screen opens.
            var configuration = IoC.Get<ConfigurationModel>();

            if (configuration.Computers == NumberOfComputers.NotSet)
            {
                var numberOfComputersViewModel = IoC.Get<NumberOfComputersViewModel>();
                ActivateItemAsync(numberOfComputersViewModel);
            }
            else if (configuration.StorageLocation == DataStorageLocation.NotSet)
            {
                var storageLocationViewModel = IoC.Get<StorageLocationViewModel>();
                ActivateItemAsync(storageLocationViewModel);
            }
            // AdminUsername is "" or whitespace, there are more than one computers, the storage location is local
            // and no user exists yet
            else if (string.IsNullOrWhiteSpace(configuration.AdminUsername) && configuration.Computers != NumberOfComputers.Single && configuration.StorageLocation == DataStorageLocation.Local && NumberOfUsers() == 0)
            {
                var administratorAccountSetupViewModel = IoC.Get<AdministratorAccountSetupViewModel>();
                ActivateItemAsync(administratorAccountSetupViewModel);
            }
            else 
            {
                // Set before the finalize screen is shown, so the window cannot be closed while
                // finalizing.
                _isBusy = true;
                var finalizeConfigurationViewModel = IoC.Get<FinalizeConfigurationViewModel>();
                ActivateItemAsync(finalizeConfigurationViewModel);
            }
        }

        /// <summary>
        /// Opens the database only when its file exists; with no file the count is 0, which lets
        /// the administrator step be offered.
        /// </summary>
        private int NumberOfUsers()
        {
            if (File.Exists(App.Configuration.DatabaseFilePath))
            {
                using (var db = new priroRoOrganizerContext())
                {
                    return db.Users.Count();
                }
            }
            return 0;
        }

        /// <summary>
        /// True for SingleComputer and MultiComputerClientServer; MultiComputerClient and any other
        /// mode give false.
        /// </summary>
        public bool ServerInstalledLocally
        {
            get
            {
                switch (App.Configuration.InstallationMode)
                {
                    case InstallationMode.SingleComputer:
                    case InstallationMode.MultiComputerClientServer:
                        return true;
                    case InstallationMode.MultiComputerClient:
                        return false;
                    default:
                        return false;
                }
            }
        }

        public async Task HandleAsync(ConfigurationWizardCancelMessage message, CancellationToken cancellationToken)
        {
            TryCloseAsync(false);
        }

        public async Task HandleAsync(ConfigurationWizardFinishMessage message, CancellationToken cancellationToken)
        {
            // The installation mode is sent both as its name and as its numeric value.
            Reporting.Clients.WPFClient.Event("ApplicationConfigured", new Dictionary<string, string> { { "InstallationMode", App.Configuration.InstallationMode.ToString() } },
                                              new Dictionary<string, double> { { "InstallationMode", (int)App.Configuration.InstallationMode } });
            // Cleared before closing, because CanCloseAsync refuses to close while the flag is
            // set.
            _isBusy = false;
            TryCloseAsync(true);
        }
        public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken)
        {
            if (_isBusy)
                return false;
            else
                return await base.CanCloseAsync(cancellationToken);
        }

        #endregion
    }
}
