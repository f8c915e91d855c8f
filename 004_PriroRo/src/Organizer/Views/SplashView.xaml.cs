using System.Windows;

namespace PriroRo.Organizer.Views
{
    public partial class SplashView : Window
    {
        public SplashView()
        {
            InitializeComponent();
        }
    }
}
