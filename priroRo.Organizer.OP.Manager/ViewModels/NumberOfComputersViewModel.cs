/*
 * Records how many computers the configuration wizard is being set up for, then moves the wizard
 * on. Each choice writes into the ConfigurationModel taken from the IoC container and then
 * publishes a next message. Cancel only publishes a cancel message.
 */
using System.Windows;
using Caliburn.Micro;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Manager.Models;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class NumberOfComputersViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public NumberOfComputersViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void SingleComputer()
        {
            var configurationModel = IoC.Get<ConfigurationModel>();
            configurationModel.Computers = NumberOfComputers.Single;
            // A single computer also fixes storage to local, while the multiple choice leaves
            // StorageLocation as it was.
            configurationModel.StorageLocation = DataStorageLocation.Local;

            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardNextMessage());
        }
        public void MultipleComputers()
        {
            var configurationModel = IoC.Get<ConfigurationModel>();
            configurationModel.Computers = NumberOfComputers.Multiple;
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardNextMessage());
        }
        public void Cancel()
        {
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardCancelMessage());
        }
    }
}
