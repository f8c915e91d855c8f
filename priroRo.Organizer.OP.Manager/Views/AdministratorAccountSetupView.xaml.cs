using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class AdministratorAccountSetupView : UserControl
    {
        public AdministratorAccountSetupView()
        {
            InitializeComponent();
        }
    }
}
