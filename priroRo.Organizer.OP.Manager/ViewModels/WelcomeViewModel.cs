/*
 * Opening page of the configuration wizard: it holds no state and only publishes a next or cancel
 * message on the UI thread, for whatever handles the wizard's navigation.
 */
using Caliburn.Micro;
using priroRo.Organizer.OP.Manager.Events;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class WelcomeViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public WelcomeViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }
        public void Next()
        {
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardNextMessage());
        }
        public void Cancel()
        {
            _eventAggregator.PublishOnUIThreadAsync(new ConfigurationWizardCancelMessage());
        }
    }
}
