using System.Windows;
using priroRo.Organizer.OP.Common;

namespace priroRo.Organizer.OP.Manager
{
    public partial class App : Application
    {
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
