using System.Windows;
using System.Windows.Controls;
using PriroRo.Pdf.Converter.ViewModel;

namespace PriroRo.Pdf.Converter
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Files dropped on a tab go to that tab's drop command.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            var tab = ((FrameworkElement)sender).DataContext;
            if (tab is ImageToPdfTabViewModel images)
                images.HandleDropCommand.Execute(e);
            else if (tab is PdfToImageTabViewModel pdfs)
                pdfs.HandleDropCommand.Execute(e);
            else if (tab is EditPdfPagesTabViewModel pages)
                pages.HandleDropCommand.Execute(e);
        }

        private void OnPageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((EditPdfPagesTabViewModel)pdfPages.DataContext).SelectionChangedCommand.Execute(pdfPages.SelectedItems);
        }
    }
}
