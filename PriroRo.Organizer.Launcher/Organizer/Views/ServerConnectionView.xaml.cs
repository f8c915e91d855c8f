using System.Windows;

namespace PriroRo.Organizer.Views
{
    public partial class ServerConnectionView : Window
    {
        public ServerConnectionView()
        {
            InitializeComponent();
        }
    }
}
