using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class BackupModeView : UserControl
    {
        public BackupModeView()
        {
            InitializeComponent();
        }
    }
}
