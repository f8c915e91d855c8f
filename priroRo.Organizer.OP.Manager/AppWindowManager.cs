/*
 * Hosts views in MainWindowContainer: a view that is itself the window is cast and returned, and
 * any other view becomes a new container's content.
 */
using Caliburn.Metro.Core;
using MahApps.Metro.Controls;

namespace priroRo.Organizer.OP.Manager
{
    public class AppWindowManager : MetroWindowManager
    {
        public override MetroWindow CreateCustomWindow(object view, bool windowIsView)
        {
            if (windowIsView)
                return view as MainWindowContainer;

            return new MainWindowContainer { Content = view };
        }
    }
}
