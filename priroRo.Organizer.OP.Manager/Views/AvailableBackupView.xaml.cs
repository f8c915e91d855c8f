using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class AvailableBackupView : UserControl
    {
        public AvailableBackupView()
        {
            InitializeComponent();
        }
    }
}
