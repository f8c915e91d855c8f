using System.Windows;

namespace PriroRo.Organizer.Views
{
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
