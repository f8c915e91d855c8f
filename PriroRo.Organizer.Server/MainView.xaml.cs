using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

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

        /// <summary>
        /// Hands the selected documents to the recycle bin, whose commands act on them.
        /// </summary>
        private void RecycleBinSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var recycleBinListBox = (ListBox)sender;
            ((ViewModels.RecycleBinViewModel)recycleBinListBox.DataContext).SelectionChangedCommand.Execute(recycleBinListBox.SelectedItems);
        }
    }
}
