using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
        }
    }
}
