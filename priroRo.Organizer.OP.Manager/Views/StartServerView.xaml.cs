using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class StartServerView : UserControl
    {
        public StartServerView()
        {
            InitializeComponent();
        }
    }
}
