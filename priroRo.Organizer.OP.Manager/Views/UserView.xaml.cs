using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class UserView : UserControl
    {
        public UserView()
        {
            InitializeComponent();
        }
    }
}
