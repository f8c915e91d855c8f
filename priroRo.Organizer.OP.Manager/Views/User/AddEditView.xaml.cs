using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views.User
{
    public partial class AddEditView : UserControl
    {
        public AddEditView()
        {
            InitializeComponent();
        }
    }
}
