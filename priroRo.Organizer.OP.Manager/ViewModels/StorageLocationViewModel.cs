/*
 * Stores where the configuration wizard should keep its data, then advances the wizard. Each
 * choice sets StorageLocation on the ConfigurationModel taken from the IoC container to local or
 * remote, then publishes a next message. Cancel publishes a cancel message and leaves the model
 * unchanged.
 */
using System.Windows;
using Caliburn.Micro;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Manager.Models;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class StorageLocationViewModel : Screen
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;

        #endregion

        #region Constructor

        public StorageLocationViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        #endregion

        #region Methods

        public void LocalComputer()
        {
            var configurationModel = IoC.Get<ConfigurationModel>();
            configurationModel.StorageLocation = DataStorageLocation.Local;
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardNextMessage());
        }

        /// <summary>
        /// Only the enum value is recorded here, and nothing about the remote computer is asked for
        /// or checked.
        /// </summary>
        public void RemoteComputer()
        {
            var configurationModel = IoC.Get<ConfigurationModel>();
            configurationModel.StorageLocation = DataStorageLocation.Remote;
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardNextMessage());
        }

        public void Cancel()
        {
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardCancelMessage());
        }

        #endregion
    }
}
