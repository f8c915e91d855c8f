/*
 * Runs a backup-configuration wizard that shows one step screen at a time and moves between steps
 * in response to messages from the event aggregator. On activation it resets the
 * BackupConfigurationModel and shows the mode-selection step. A next message leads to the off-site
 * account step when automatic off-site mode has no username yet, and to the save step otherwise. A
 * finish message records a telemetry event and closes the wizard with success, while a cancel
 * message closes it without success.
 */
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Caliburn.Metro;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Manager.Models;
using priroRo.Organizer.Reporting.Clients;
using PostSharp.Patterns.Diagnostics;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    internal class BackupConfigurationViewModel : Conductor<IScreen>, IHandle<BackupWizardCancelMessage>, IHandle<BackupWizardNextMessage>, IHandle<BackupWizardFinishMessage>
    {
        readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// While true, CanCloseAsync refuses every close request, so the wizard stays open from
        /// entering the save step until the finish message.
        /// </summary>
        bool _isBusy;

        public BackupConfigurationViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Without this subscription the HandleAsync methods would never receive the cancel,
            // next and finish messages that the step screens publish.
            _eventAggregator.Subscribe(this);
            DisplayName = "priroRo Organizer On-Premise Backup Configuration Wizard";
        }

        [Log(AttributePriority = 1)]
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // The step screens read and write the model they get from IoC in the same way, and
            // resetting it first clears any choices left from an earlier run of the wizard.
            IoC.Get<BackupConfigurationModel>().Reset();

            await base.OnActivateAsync(cancellationToken);
            var modeViewModel = IoC.Get<BackupModeViewModel>();
            ActivateItemAsync(modeViewModel);
        }

        [Log(AttributePriority = 1)]
        public async Task HandleAsync(BackupWizardCancelMessage message, CancellationToken cancellationToken)
        {
            TryCloseAsync(false);
        }

        [Log(AttributePriority = 1)]
        public async Task HandleAsync(BackupWizardNextMessage message, CancellationToken cancellationToken)
        {
            var configuration = IoC.Get<BackupConfigurationModel>();
            // For example, choosing automatic off-site with an empty username shows the account
            // step, and a later next message with a username filled in goes to the save step; a
            // manual choice goes straight to the save step.
            if (configuration.BackupMode == BackupMode.AutomaticOffSite && string.IsNullOrWhiteSpace(configuration.Username))
            {
                var accountViewModel = IoC.Get<OffSiteBackupAccountInformationViewModel>();
                ActivateItemAsync(accountViewModel);
            }
            else
            {
                // Set before the save step activates, so closing is refused from here until the
                // finish handler clears it.
                _isBusy = true;
                var saveViewModel = IoC.Get<SaveBackupConfigurationViewModel>();
                ActivateItemAsync(saveViewModel);
            }
        }

        [Log(AttributePriority = 1)]
        public async Task HandleAsync(BackupWizardFinishMessage message, CancellationToken cancellationToken)
        {
            // Track configuration when saved
            WPFClient.Event("BackupConfigured", new Dictionary<string, string>
            {
                {"BackupMode", App.Configuration.BackupMode.ToString()}
            }, null);

            // This must be cleared before TryCloseAsync, or CanCloseAsync would reject this close
            // as well.
            _isBusy = false;
            TryCloseAsync(true);
        }

        [Log(AttributePriority = 1)]
        public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken)
        {
            // While busy, this also blocks the close that a cancel message asks for.
            if (_isBusy)
                return false;
            else
                return await base.CanCloseAsync(cancellationToken);
        }
    }
}
