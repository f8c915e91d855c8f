/*
 * Provides the first wizard step. Each choice stores a backup mode on the BackupConfigurationModel
 * taken from IoC and then publishes a next message so the hosting wizard can pick the following
 * step. Cancel publishes a cancel message instead.
 */
using Caliburn.Micro;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Manager.Models;
using PostSharp.Patterns.Diagnostics;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class BackupModeViewModel : Screen
    {
        readonly IEventAggregator _eventAggregator;

        public BackupModeViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        [Log(AttributePriority = 1)]
        public void AutomaticOffSite()
        {
            // The mode has to be stored before the message is published, because the next-message
            // handler branches on it.
            IoC.Get<BackupConfigurationModel>().BackupMode = BackupMode.AutomaticOffSite;
            _eventAggregator.PublishOnUIThreadAsync(new BackupWizardNextMessage());
        }

        [Log(AttributePriority = 1)]
        public void Manual()
        {
            IoC.Get<BackupConfigurationModel>().BackupMode = BackupMode.Manual;
            _eventAggregator.PublishOnUIThreadAsync(new BackupWizardNextMessage());
        }

        [Log(AttributePriority = 1)]
        public void Cancel()
        {
            _eventAggregator.PublishOnUIThreadAsync(new BackupWizardCancelMessage());
        }
    }
}
