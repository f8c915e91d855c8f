using System.Linq;
using System.Windows;

namespace PriroRo.Organizer.Views
{
    public partial class SplashView : Window
    {
        public SplashView()
        {
            InitializeComponent();
            // The start shows the main window right after this one; the splash closes once the
            // main window is drawn, so that closing the main window ends the program.
            Loaded += (sender, e) => Application.Current.Windows.OfType<MainView>().First().ContentRendered += (main, rendered) => Close();
        }
    }
}
