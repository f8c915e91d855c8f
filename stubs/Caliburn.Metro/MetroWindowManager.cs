// Stand-in for Caliburn.Metro (not served by any registry): a window manager whose windows come
// from CreateCustomWindow, so an application can give every view its own window class.
using System.Windows;
using Caliburn.Micro;
using MahApps.Metro.Controls;

namespace Caliburn.Metro.Core
{
    public class MetroWindowManager : WindowManager
    {
        public virtual MetroWindow CreateCustomWindow(object view, bool windowIsView)
        {
            return windowIsView ? view as MetroWindow : new MetroWindow { Content = view };
        }

        protected override Window EnsureWindow(object model, object view, bool isDialog)
        {
            var window = CreateCustomWindow(view, view is MetroWindow);
            window.SizeToContent = SizeToContent.WidthAndHeight;
            if (isDialog && Application.Current?.MainWindow != null && Application.Current.MainWindow != window)
                window.Owner = Application.Current.MainWindow;
            return window;
        }
    }
}
