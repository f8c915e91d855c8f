using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using priroRo.Organizer.OP.Manager.Models;
using priroRo.Organizer.OP.Manager.ViewModels;

namespace priroRo.Organizer.OP.Manager
{
    /// <summary>
    /// Registers the window manager, the event aggregator and the two wizard models as singletons
    /// (the wizard steps share the models through IoC.Get), every screen per request, and shows
    /// MainViewModel.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private readonly SimpleContainer container = new SimpleContainer();

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            container.RegisterSingleton(typeof(IWindowManager), null, typeof(AppWindowManager));
            container.RegisterSingleton(typeof(IEventAggregator), null, typeof(EventAggregator));
            container.RegisterSingleton(typeof(ConfigurationModel), null, typeof(ConfigurationModel));
            container.RegisterSingleton(typeof(BackupConfigurationModel), null, typeof(BackupConfigurationModel));
            foreach (var screen in GetType().Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(IScreen).IsAssignableFrom(t)))
                container.RegisterPerRequest(screen, null, screen);
        }

        protected override object GetInstance(Type service, string key)
        {
            return container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return container.GetAllInstances(service, null);
        }

        protected override void BuildUp(object instance)
        {
            container.BuildUp(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            DisplayRootViewFor<MainViewModel>();
        }
    }
}
