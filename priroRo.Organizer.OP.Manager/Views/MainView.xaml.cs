using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
