using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class ConfigurationWizardView : UserControl
    {
        public ConfigurationWizardView()
        {
            InitializeComponent();
        }
    }
}
