using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class BackupConfigurationView : UserControl
    {
        public BackupConfigurationView()
        {
            InitializeComponent();
        }
    }
}
