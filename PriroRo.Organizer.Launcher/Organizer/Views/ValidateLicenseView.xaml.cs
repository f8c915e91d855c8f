using System.Windows;

namespace PriroRo.Organizer.Views
{
    public partial class ValidateLicenseView : Window
    {
        public ValidateLicenseView()
        {
            InitializeComponent();
        }
    }
}
