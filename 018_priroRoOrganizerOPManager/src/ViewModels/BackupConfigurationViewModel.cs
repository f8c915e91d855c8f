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
    /// <summary>
    /// Wizard shell: each step is a child screen, and steps talk back to it only through event
    /// aggregator messages.
    /// </summary>
    internal class BackupConfigurationViewModel : Conductor<IScreen>, IHandle<BackupWizardCancelMessage>, IHandle<BackupWizardNextMessage>, IHandle<BackupWizardFinishMessage>
    {
        readonly IEventAggregator _eventAggregator;
        bool _isBusy;

        public BackupConfigurationViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            DisplayName = "priroRo Organizer On-Premise Backup Configuration Wizard";
        }

        [Log(AttributePriority = 1)]
        protected override void OnActivate()
        {
            // Cleared on every activation because the model is fetched from the container each
            // time, so leftover mode or account details would otherwise carry into a new run.
            IoC.Get<BackupConfigurationModel>().Reset();

            base.OnActivate();
            var modeViewModel = IoC.Get<BackupModeViewModel>();
            ActivateItem(modeViewModel);
        }

        [Log(AttributePriority = 1)]
        public void Handle(BackupWizardCancelMessage message)
        {
            TryClose(false);
        }

        [Log(AttributePriority = 1)]
        public void Handle(BackupWizardNextMessage message)
        {
            var configuration = IoC.Get<BackupConfigurationModel>();
            // Account details are asked for only when off-site mode has no user name yet; manual
            // mode, or a name already set, goes straight to saving.
            if (configuration.BackupMode == BackupMode.AutomaticOffSite && string.IsNullOrWhiteSpace(configuration.Username))
            {
                var accountViewModel = IoC.Get<OffSiteBackupAccountInformationViewModel>();
                ActivateItem(accountViewModel);
            }
            else
            {
                // Set before the save screen activates, because saving happens in its activation,
                // and closing must be refused from here until the finish message arrives.
                _isBusy = true;
                var saveViewModel = IoC.Get<SaveBackupConfigurationViewModel>();
                ActivateItem(saveViewModel);
            }
        }

        [Log(AttributePriority = 1)]
        public void Handle(BackupWizardFinishMessage message)
        {
            // Track configuration when saved
            WPFClient.Event("BackupConfigured", new Dictionary<string, string>
            {
                {"BackupMode", App.Configuration.BackupMode.ToString()}
            }, null);

            // Cleared before closing, otherwise the CanClose check below would block this close
            // too.
            _isBusy = false;
            TryClose(true);
        }

        [Log(AttributePriority = 1)]
        public override void CanClose(Action<bool> callback)
        {
            // While busy the close request is refused outright instead of going to the base check.
            if (_isBusy)
                callback(false);
            else
                base.CanClose(callback);
        }
    }
}
