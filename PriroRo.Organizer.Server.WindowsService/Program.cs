/*
 * Entry point that first validates the program's component license, then uses Topshelf to host
 * ServiceClass as a Windows service. The service runs as LocalSystem with delayed automatic start,
 * and its description, names and log4net configuration file come from the string lookup.
 */
using log4net;
using System.ComponentModel;
using System.Text;
using System.IO;
using Topshelf;


namespace PriroRo.Organizer.Server.WindowsService
{
    [LicenseProvider(typeof(AppLicenseProvider))]
    class Program
    {
        static void Main(string[] args)
        {
            // Validate throws when the license provider rejects the type, so the host is never
            // built or run.
            System.ComponentModel.LicenseManager.Validate(typeof(Program));

            var host = HostFactory.New(x =>
            {

                x.Service<ServiceClass>(s =>
                {
                    s.ConstructUsing(name => new ServiceClass());
                    s.WhenStarted(tc => tc.Start());
                    s.WhenStopped(tc => tc.Stop());
                });
                x.RunAsLocalSystem();
                x.StartAutomaticallyDelayed();


                x.SetDescription(StringResources.StringLookup.GetString(96));
                x.SetDisplayName(StringResources.StringLookup.GetString(20));
                x.SetServiceName(StringResources.StringLookup.GetString(208));

                // The log4net configuration file is resolved next to the executing assembly, not
                // the working directory.
                x.UseLog4Net(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), StringResources.StringLookup.GetString(252)));
            });

            host.Run();

        }

    }
}
