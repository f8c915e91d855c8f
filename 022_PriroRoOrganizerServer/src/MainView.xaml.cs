using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace PriroRo.Organizer.Server
{
    public partial class MainView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the DockPanel holding the recycle-bin list and data grid;
        /// those named fields stay null until it runs.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
        }
    }
}
