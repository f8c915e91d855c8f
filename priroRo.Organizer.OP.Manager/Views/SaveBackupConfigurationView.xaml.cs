using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class SaveBackupConfigurationView : UserControl
    {
        public SaveBackupConfigurationView()
        {
            InitializeComponent();
        }
    }
}
