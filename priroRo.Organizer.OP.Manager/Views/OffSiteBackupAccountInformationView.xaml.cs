using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class OffSiteBackupAccountInformationView : UserControl
    {
        public OffSiteBackupAccountInformationView()
        {
            InitializeComponent();
        }
    }
}
