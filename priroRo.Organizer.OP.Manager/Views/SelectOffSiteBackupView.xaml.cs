using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class SelectOffSiteBackupView : UserControl
    {
        public SelectOffSiteBackupView()
        {
            InitializeComponent();
        }
    }
}
