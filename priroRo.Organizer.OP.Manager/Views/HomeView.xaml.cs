using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
