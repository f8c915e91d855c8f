using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class UsersView : UserControl
    {
        public UsersView()
        {
            InitializeComponent();
        }
    }
}
