/*
 * Provides the wizard's final step. Activating the screen copies the mode, username and password
 * from the BackupConfigurationModel into App.Configuration and writes it out, and Finish then
 * tells subscribers that configuration is complete.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Manager.Models;
using PostSharp.Patterns.Diagnostics;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class SaveBackupConfigurationViewModel : Screen
    {
        readonly IEventAggregator _eventAggregator;
        readonly BackupConfigurationModel _model;

        public SaveBackupConfigurationViewModel(IEventAggregator eventAggregator)
        {
            _model = IoC.Get<BackupConfigurationModel>();
            _eventAggregator = eventAggregator;
        }

        [Log(AttributePriority = 1)]
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);

            // Save the configuration
            App.Configuration.BackupMode = _model.BackupMode;
            App.Configuration.BackupUserName = _model.Username;
            App.Configuration.BackupPassword = _model.Password;
            // The last backup time and error are cleared so that no result from before remains
            // stored alongside the new settings.
            App.Configuration.LastBackupCreated = null;
            App.Configuration.LastBackupError = string.Empty;
            // This runs after every field is assigned, so a single write persists them together.
            App.Configuration.Write();
        }

        [Log(AttributePriority = 1)]
        public void Finish()
        {
            // The configured message goes out first, and the finish message then lets the wizard
            // clear its busy flag and close with success.
            _eventAggregator.PublishOnUIThreadAsync(new ApplicationConfiguredMessage());
            _eventAggregator.PublishOnUIThreadAsync(new BackupWizardFinishMessage());
        }
    }
}
