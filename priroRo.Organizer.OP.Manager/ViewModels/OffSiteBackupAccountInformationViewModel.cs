/*
 * Collects off-site backup credentials for one wizard step and keeps Next disabled until both
 * fields have non-blank text. Next checks the credentials with
 * OffSiteBackupService.EnableOffSiteBackup while a progress dialog is shown. A failed check sets
 * ValidationFailure. A passed check stores both values on the BackupConfigurationModel from IoC
 * and publishes a next-step message.
 */
using Caliburn.Micro;
using priroRo.Organizer.OP.Backup;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Manager.Models;
using PriroRo.Organizer.UserControls;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class OffSiteBackupAccountInformationViewModel : Screen
    {
        /// <summary>
        /// Next and Cancel report their outcome to the wizard by publishing messages through this
        /// aggregator.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        public OffSiteBackupAccountInformationViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        private string username;
        public string Username
        {
            get { return username; }
            set 
            { 
                username = value;
                // Only CanNext is notified, so Caliburn.Micro re-checks the Next guard when this
                // changes.
                NotifyOfPropertyChange(() => CanNext);
            }
        }

        private string password;
        public string Password
        {
            get { return password; }
            // Retyping the password clears an earlier failure flag, which hides the error at once.
            set { password = value; ValidationFailure = false; NotifyOfPropertyChange(() => CanNext); }
        }

        private bool validationFailure;

        public bool ValidationFailure
        {
            get { return validationFailure; }
            set { validationFailure = value; NotifyOfPropertyChange(() => ValidationFailure); }
        }


        public void Next()
        {
            //validate the username and password
            var result = ProgressDialog.Execute("Validating credentials. Please wait...", () =>
            {
                OffSiteBackupService.EnableOffSiteBackup(Username, Password);
            },
             new ProgressDialogSettings(false, false, true)
             );


            if (result.OperationFailed)
            {
                // No message is published here, so the wizard stays on this step.
                ValidationFailure = true;
            }
            else
            {
                //set the credentials, and navigate to the next form
                BackupConfigurationModel model = IoC.Get<BackupConfigurationModel>();
                model.Username = Username;
                model.Password = password;

                // This is published only after the model holds the credentials, so the next step
                // can read them.
                _eventAggregator.PublishOnUIThreadAsync(new BackupWizardNextMessage());
            }
        }

        /// <summary>
        /// Caliburn.Micro binds this guard to Next, and input made only of spaces counts as empty.
        /// </summary>
        public bool CanNext
        {
            get 
            {
                //all fields must be populated
                return !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password);
            }
        }

        public void Cancel()
        {
            _eventAggregator.PublishOnUIThreadAsync(new BackupWizardCancelMessage());
        }
    }
}
