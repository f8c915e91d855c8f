/*
 * Collects an administrator username and a password typed twice for a setup wizard step. Next is
 * enabled only when all three fields are non-blank. A mismatch sets a validation flag and the step
 * does not advance; editing either password clears it. Matching credentials are stored in the
 * ConfigurationModel resolved from the IoC container, then a next message is published through the
 * event aggregator; Cancel publishes a cancel message instead.
 */
using Caliburn.Micro;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Manager.Models;
using System;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class AdministratorAccountSetupViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        private string username;
        private string password;
        private string confirmPassword;

        private bool validationFailure;

        public AdministratorAccountSetupViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            // Prefills the name, so the user only has to enter both passwords before Next becomes
            // enabled.
            Username = "Administrator";
        }

        public string Username
        {
            get { return username; }
            set
            {
                username = value;
                NotifyOfPropertyChange(() => CanNext);
            }
        }
        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                // Clears any earlier mismatch warning as soon as the user edits, so the flag only
                // reflects the last Next attempt.
                ValidationFailure = false;
                NotifyOfPropertyChange(() => CanNext);
            }
        }
        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set
            {
                confirmPassword = value;
                ValidationFailure = false;
                NotifyOfPropertyChange(() => CanNext);
            }
        }

        public bool ValidationFailure
        {
            get { return validationFailure; }
            set
            {
                validationFailure = value;
                NotifyOfPropertyChange(() => ValidationFailure);
            }
        }

        public void Next()
        {
            // Ordinal string equality, e.g. "abc" against "abc " counts as a mismatch and keeps
            // the user on this step.
            if (password != confirmPassword)
            {
                ValidationFailure = true;
                return;
            }

            var configuration = IoC.Get<ConfigurationModel>();
            configuration.AdminUsername = Username;
            configuration.AdminPassword = password;

            // The returned task is not awaited, so Next returns before subscribers handle the
            // message.
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardNextMessage());
        }

        public bool CanNext
        {
            get
            {
                // Whitespace-only input counts as empty, e.g. a username of "   " keeps Next
                // disabled.
                return !String.IsNullOrWhiteSpace(Username)
                    && !String.IsNullOrWhiteSpace(Password)
                    && !String.IsNullOrWhiteSpace(ConfirmPassword);
            }
        }

        public void Cancel()
        {
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardCancelMessage());
        }
    }
}
