using System.Windows;

namespace PriroRo.Organizer.Views
{
    public partial class ErrorReportingView : Window
    {
        public ErrorReportingView()
        {
            InitializeComponent();
        }
    }
}
