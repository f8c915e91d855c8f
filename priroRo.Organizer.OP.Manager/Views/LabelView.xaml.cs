using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class LabelView : UserControl
    {
        public LabelView()
        {
            InitializeComponent();
        }
    }
}
