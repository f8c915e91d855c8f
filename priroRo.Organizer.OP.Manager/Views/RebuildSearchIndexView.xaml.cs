using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class RebuildSearchIndexView : UserControl
    {
        public RebuildSearchIndexView()
        {
            InitializeComponent();
        }
    }
}
