/*
 * Creates the dialog window from its XAML markup and adds no logic of its own.
 */
namespace PriroRo.Organizer.Server
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using PriroRo.Organizer.Server.ViewModels;


    public partial class UsersDialog : Window
    {
        public UsersDialog()
        {
            // Loads the markup; named elements stay null until this runs.
            InitializeComponent();

        }
    }
}
