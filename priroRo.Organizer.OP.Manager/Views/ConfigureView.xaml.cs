using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class ConfigureView : UserControl
    {
        public ConfigureView()
        {
            InitializeComponent();
        }
    }
}
