using System.Windows;
using PriroRo.Organizer.Server.Code;

namespace PriroRo.Organizer.Server
{
    public partial class AvailableBackupsDialog : Window
    {
        public AvailableBackupsDialog()
        {
            InitializeComponent();
            // The view model closes the dialog through this command once a backup is chosen.
            DataContextChanged += (sender, e) =>
            {
                if (DataContext is IDialogWindow dialog)
                    dialog.DialogResultCommand = new RelayCommand(result => DialogResult = (bool)result);
            };
        }
    }
}
