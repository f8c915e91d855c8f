using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class FinalizeConfigurationView : UserControl
    {
        public FinalizeConfigurationView()
        {
            InitializeComponent();
        }
    }
}
