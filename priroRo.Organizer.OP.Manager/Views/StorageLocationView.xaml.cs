using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class StorageLocationView : UserControl
    {
        public StorageLocationView()
        {
            InitializeComponent();
        }
    }
}
