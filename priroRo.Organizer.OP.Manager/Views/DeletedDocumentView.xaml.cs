using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views
{
    public partial class DeletedDocumentView : UserControl
    {
        public DeletedDocumentView()
        {
            InitializeComponent();
        }
    }
}
