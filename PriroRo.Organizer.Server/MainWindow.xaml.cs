/*
 * Code-behind for the server's main window: on load it checks that the database is reachable and
 * seeds the service library's connection string, and on close it asks for confirmation and stops
 * the service if it is still running.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using PriroRo.Organizer.Server.Code;

namespace PriroRo.Organizer.Server
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class Main : Window
    {
        public Main()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // MainView's DataContext is cast directly to MainViewModel, so it must hold one by the
            // time the window closes.
            MainViewModel vm = (MainViewModel)MainView.DataContext;
            if (!vm.IsServerStopped)
            {
                var mbResult = MessageBox.Show("Service is running. Do you really want to close this application?", "Exit Application", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (mbResult == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                vm.StopServiceCommand.Execute(null);
            }   
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Shutdown only requests exit; the connection-string step below still runs in this
            // handler.
            if (!ApplicationHelper.CheckDatabase())
            {
                App.Current.Shutdown();
            }

            // The service library's setting is filled only when blank, so a value already set
            // there is kept.
            if (string.IsNullOrWhiteSpace(PriroRo.Organizer.ServiceLibrary.ServiceSettings.DBConnectionString))
            {
                PriroRo.Organizer.ServiceLibrary.ServiceSettings.DBConnectionString = ApplicationHelper.ConnectionString;
            }
        }        

        
    }
}
