/*
 * Builds this user control from its XAML markup and adds no behavior of its own.
 */
namespace PriroRo.Organizer.Server.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;


    public partial class CheckedLabelView : UserControl
    {
        public CheckedLabelView()
        {
            // Loads the markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
