// Stand-in for Topshelf, Topshelf.Nancy and Topshelf.NLog (not served by any registry). The service
// runs as a console program: it is constructed and started, its Nancy endpoints are started after
// it, and on Ctrl+C or SIGTERM the endpoints and then the service are stopped. The Windows service
// settings (name, start mode, account, URL reservations, firewall rules) are accepted and do
// nothing here.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Nancy.Bootstrapper;
using Nancy.Hosting.Self;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            configurator.Runner.Run();
            return TopshelfExitCode.Ok;
        }
    }

    public class HostConfigurator
    {
        internal IServiceRunner Runner { get; set; }

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            Runner = service;
        }

        public void StartAutomaticallyDelayed() { }
        public void SetServiceName(string name) { }
        public void SetDisplayName(string name) { }
        public void SetDescription(string description) { }
        public void RunAsLocalSystem() { }

        /// <summary>
        /// NLog reads its own configuration; nothing more to set up here.
        /// </summary>
        public void UseNLog() { }
    }

    internal interface IServiceRunner
    {
        void Run();
    }

    public class ServiceConfigurator<T> : IServiceRunner where T : class
    {
        private Func<T> construct;
        private Action<T> started = s => { };
        private Action<T> stopped = s => { };
        internal readonly List<Action> AfterStart = new List<Action>();
        internal readonly List<Action> BeforeStop = new List<Action>();

        public void ConstructUsing(Func<T> factory) { construct = factory; }
        public void WhenStarted(Action<T> start) { started = start; }
        public void WhenStopped(Action<T> stop) { stopped = stop; }

        public void Run()
        {
            var service = construct();
            using (var stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
                {
                    started(service);
                    AfterStart.ForEach(a => a());
                    stop.Wait();
                    BeforeStop.ForEach(a => a());
                    stopped(service);
                }
            }
        }
    }
}

namespace Topshelf.Nancy
{
    public class NancyServiceConfiguration
    {
        internal readonly List<Uri> Uris = new List<Uri>();
        internal INancyBootstrapper Bootstrapper = new global::Nancy.DefaultNancyBootstrapper();

        public void AddHost(string scheme, string domain, int port)
        {
            Uris.Add(new UriBuilder(scheme, domain, port).Uri);
        }

        public void CreateUrlReservationsOnInstall() { }
        public void OpenFirewallPortsOnInstall(string firewallRuleName) { }

        public void UseBootstrapper(INancyBootstrapper bootstrapper)
        {
            Bootstrapper = bootstrapper;
        }
    }

    public static class NancyServiceConfiguratorExtensions
    {
        /// <summary>
        /// The endpoint starts once the service has started and stops before it stops.
        /// </summary>
        public static ServiceConfigurator<T> WithNancyEndpoint<T>(this ServiceConfigurator<T> service, HostConfigurator host,
            Action<NancyServiceConfiguration> configure) where T : class
        {
            var configuration = new NancyServiceConfiguration();
            configure(configuration);
            NancyHost nancyHost = null;
            service.AfterStart.Add(() =>
            {
                nancyHost = new NancyHost(configuration.Bootstrapper, configuration.Uris.ToArray());
                nancyHost.Start();
            });
            service.BeforeStop.Add(() => nancyHost?.Stop());
            return service;
        }
    }
}
