using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class NumberOfComputersView : UserControl
    {
        public NumberOfComputersView()
        {
            InitializeComponent();
        }
    }
}
