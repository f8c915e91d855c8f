using System.Windows;
using priroRo.Organizer.OP.Common;

namespace priroRo.Organizer.OP.Manager
{
    public partial class App : Application
    {
        /// <summary>
        /// Created with the application, the bootstrapper shows the shell on Startup (a keyed
        /// resource in App.xaml would be loaded only on demand, and nothing asks for it).
        /// </summary>
        public App()
        {
            new AppBootstrapper();
        }

        /// <summary>
        /// The on-premise settings (Settings.xml) that the manager shows and changes, shared with
        /// the server.
        /// </summary>
        public static priroRoOrganizerConfiguration Configuration
        {
            get { return priroRoOrganizerConfiguration.Instance; }
        }
    }
}
