/*
 * Opens the configuration wizard as a modal dialog through the injected window manager, resolving
 * the wizard from the IoC container each time Configure runs.
 */
using Caliburn.Micro;
using priroRo.Organizer.OP.Manager.Views;
using priroRo.Organizer.OP.Manager.Models;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class ConfigureViewModel : Screen
    {
        private IWindowManager _windowManager;

        public ConfigureViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
        }
        public void Configure()
        {
            _windowManager.ShowDialog(IoC.Get<ConfigurationWizardViewModel>());
        }
    }
}
