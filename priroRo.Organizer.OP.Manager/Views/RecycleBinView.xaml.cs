using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class RecycleBinView : UserControl
    {
        public RecycleBinView()
        {
            InitializeComponent();
        }
    }
}
