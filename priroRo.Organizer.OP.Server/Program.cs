using priroRo.Organizer.OP.Backup;
using Nancy.Bootstrapper;
using Topshelf;
using Topshelf.Nancy;

namespace priroRo.Organizer.OP.Server
{
    class Program
    {
        static void Main(string[] args)
        {

            HostFactory.Run(x =>
            {
                // NLog is set up here, before the service is built, so Topshelf's own messages go
                // to the same logs.
                x.UseNLog();

                x.Service<priroRoOrganizerService>(s =>
                {
                    s.ConstructUsing(() => new priroRoOrganizerService());
                    s.WhenStarted(svc => svc.Start());
                    s.WhenStopped(svc => svc.Stop());

                    s.WithNancyEndpoint(x, c =>
                    {
                        // The API listens on port 5610 (the self host takes "localhost" as every interface, so
                        // other computers reach it). Installing the service also
                        // reserves the URL and opens the firewall port.
                        c.AddHost("http", "localhost", 5610);
                        c.CreateUrlReservationsOnInstall();
                        c.OpenFirewallPortsOnInstall("priroRo.Organizer.OnPremise.Server");
                        c.UseBootstrapper(new priroRoNancyBootstrapper());
                    });
                });

                // The service starts delayed at boot and runs as LocalSystem.
                x.StartAutomaticallyDelayed();
                x.SetServiceName("priroRo.Organizer.OnPremise.Server");
                x.SetDisplayName("priroRo Organizer On-Premise Server");
                x.SetDescription("Windows Service for priroRo Organizer On-Premise Server");
                x.RunAsLocalSystem();

            });
        }
        
    }
}
