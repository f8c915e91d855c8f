using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class DatabaseUnavailableView : UserControl
    {
        public DatabaseUnavailableView()
        {
            InitializeComponent();
        }
    }
}
