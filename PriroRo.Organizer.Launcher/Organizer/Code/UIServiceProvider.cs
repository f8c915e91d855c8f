using System;
using System.Collections.Generic;
using System.Windows;

namespace PriroRo.Organizer.Code
{
    public interface IUIServiceProvider
    {
        MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton buttons, MessageBoxImage image);
        bool? ShowDialog(string viewName, object dataContext);
    }

    /// <summary>
    /// Opens the client's windows by the names they are registered under, and its message boxes.
    /// </summary>
    public class UIServiceProvider : IUIServiceProvider
    {
        private static readonly UIServiceProvider instance = new UIServiceProvider();
        private readonly Dictionary<string, Type> views = new Dictionary<string, Type>();

        public static UIServiceProvider Instance
        {
            get { return instance; }
        }

        public void Register(string viewName, Type viewType)
        {
            views[viewName] = viewType;
        }

        public MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return MessageBox.Show(text, caption, buttons, image);
        }

        /// <summary>
        /// Shows the registered window over the main window, with the view model given.
        /// </summary>
        public bool? ShowDialog(string viewName, object dataContext)
        {
            var window = (Window)Activator.CreateInstance(views[viewName]);
            window.DataContext = dataContext;
            if (Application.Current != null && Application.Current.MainWindow != window && Application.Current.MainWindow.IsVisible)
                window.Owner = Application.Current.MainWindow;
            return window.ShowDialog();
        }
    }
}
