using System.Windows;

namespace PriroRo.Organizer.Server
{
    public partial class AddEditUser : Window
    {
        public AddEditUser()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
