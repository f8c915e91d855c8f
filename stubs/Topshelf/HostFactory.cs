// Stand-in for Topshelf, Topshelf.Nancy and Topshelf.NLog (not served by any registry). Without a
// verb the service runs as a console program: it is constructed and started, its Nancy endpoints
// are started after it, and on Ctrl+C or SIGTERM the endpoints and then the service are stopped.
// Started by the Windows service control manager, it runs as a Windows service. The verbs the
// manager passes ("install", "start", "stop"; options such as --sudo are ignored) register the
// program as a Windows service under the name, display name, description and start mode set here
// (and open the firewall ports asked for), or start or stop that service; where there is no
// service control manager they say so and exit with a non-zero code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Nancy.Bootstrapper;
using Nancy.Hosting.Self;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        Failed = 1
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            var verb = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault(a => !a.StartsWith("-"));
            var code = verb == null ? configurator.Run() : configurator.Control(verb.ToLowerInvariant());
            Environment.ExitCode = (int)code;
            return code;
        }
    }

    public class HostConfigurator
    {
        private string serviceName, displayName, description;
        private bool delayed;

        internal IServiceRunner Runner { get; set; }
        internal readonly List<string[]> InstallCommands = new List<string[]>();

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            Runner = service;
        }

        public void StartAutomaticallyDelayed() { delayed = true; }
        public void SetServiceName(string name) { serviceName = name; }
        public void SetDisplayName(string name) { displayName = name; }
        public void SetDescription(string text) { description = text; }

        /// <summary>
        /// LocalSystem is the account a service created without one runs as.
        /// </summary>
        public void RunAsLocalSystem() { }

        /// <summary>
        /// NLog reads its own configuration; nothing more to set up here.
        /// </summary>
        public void UseNLog() { }

        internal TopshelfExitCode Run()
        {
            if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
            {
                ServiceBase.Run(new WindowsService(serviceName, Runner));
                return TopshelfExitCode.Ok;
            }
            using (var stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
                {
                    Runner.Start();
                    stop.Wait();
                    Runner.Stop();
                }
            }
            return TopshelfExitCode.Ok;
        }

        internal TopshelfExitCode Control(string verb)
        {
            if (!OperatingSystem.IsWindows())
            {
                Console.Error.WriteLine("'{0}' needs the Windows service control manager, which this machine does not have.", verb);
                return TopshelfExitCode.Failed;
            }
            try
            {
                switch (verb)
                {
                    case "install":
                        var binPath = "\"" + Environment.ProcessPath + "\"";
                        var ok = Execute("sc.exe", "create", serviceName, "binPath=", binPath, "start=", delayed ? "delayed-auto" : "auto", "DisplayName=", displayName ?? serviceName)
                            && (description == null || Execute("sc.exe", "description", serviceName, description));
                        return ok && InstallCommands.All(c => Execute("netsh", c)) ? TopshelfExitCode.Ok : TopshelfExitCode.Failed;
                    case "start":
                    case "stop":
                        using (var controller = new ServiceController(serviceName))
                        {
                            var wanted = verb == "start" ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                            if (controller.Status != wanted)
                            {
                                if (verb == "start") controller.Start(); else controller.Stop();
                                controller.WaitForStatus(wanted, TimeSpan.FromMinutes(2));
                            }
                        }
                        return TopshelfExitCode.Ok;
                    default:
                        Console.Error.WriteLine("Unknown command '{0}': use install, start or stop, or no command to run in the console.", verb);
                        return TopshelfExitCode.Failed;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0} failed: {1}", verb, e.Message);
                return TopshelfExitCode.Failed;
            }
        }

        private static bool Execute(string program, params string[] arguments)
        {
            var info = new ProcessStartInfo(program) { UseShellExecute = false };
            foreach (var argument in arguments)
                info.ArgumentList.Add(argument);
            using (var process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }

    internal class WindowsService : ServiceBase
    {
        private readonly IServiceRunner runner;

        public WindowsService(string name, IServiceRunner runner)
        {
            ServiceName = name;
            this.runner = runner;
        }

        protected override void OnStart(string[] args) { runner.Start(); }
        protected override void OnStop() { runner.Stop(); }
    }

    internal interface IServiceRunner
    {
        void Start();
        void Stop();
    }

    public class ServiceConfigurator<T> : IServiceRunner where T : class
    {
        private Func<T> construct;
        private Action<T> started = s => { };
        private Action<T> stopped = s => { };
        private T service;
        internal readonly List<Action> AfterStart = new List<Action>();
        internal readonly List<Action> BeforeStop = new List<Action>();

        public void ConstructUsing(Func<T> factory) { construct = factory; }
        public void WhenStarted(Action<T> start) { started = start; }
        public void WhenStopped(Action<T> stop) { stopped = stop; }

        public void Start()
        {
            service = construct();
            started(service);
            AfterStart.ForEach(a => a());
        }

        public void Stop()
        {
            BeforeStop.ForEach(a => a());
            stopped(service);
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

        internal string FirewallRuleName;

        /// <summary>
        /// The stand-in's self host needs no URL reservation.
        /// </summary>
        public void CreateUrlReservationsOnInstall() { }
        public void OpenFirewallPortsOnInstall(string firewallRuleName) { FirewallRuleName = firewallRuleName; }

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
            if (configuration.FirewallRuleName != null)
                host.InstallCommands.AddRange(configuration.Uris.Select(u =>
                    new[] { "advfirewall", "firewall", "add", "rule", "name=" + configuration.FirewallRuleName, "dir=in", "action=allow", "protocol=TCP", "localport=" + u.Port }));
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
