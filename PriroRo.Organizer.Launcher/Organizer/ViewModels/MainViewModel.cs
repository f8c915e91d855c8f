using System.IO;
using System.Windows.Input;
using PriroRo.Organizer.Code;
using PriroRo.Organizer.Commands;

namespace PriroRo.Organizer.ViewModels
{
    /// <summary>
    /// The main window: scanning, importing, OCR import and screen capture, and the documents a
    /// printer hands over. Its folder monitors start with it.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
            ScanDocumentCommand = new DelegateCommand(() => UIServiceProvider.Instance.ShowDialog("ScanDocumentView", null));
            OcrAndImportDocumentsCommand = new DelegateCommand(() => UIServiceProvider.Instance.ShowDialog("OcrAndImportDocumentsView", null));
            ScreenCaptureCommand = new DelegateCommand(() => UIServiceProvider.Instance.ShowDialog("ScreenCaptureView", null));
            ImportDocumentsCommand = new DelegateCommand(OnImportDocuments);
            FolderMonitor.FolderMonitorStart();
        }

        public ICommand ScanDocumentCommand { get; private set; }
        public ICommand ImportDocumentsCommand { get; private set; }
        public ICommand OcrAndImportDocumentsCommand { get; private set; }
        public ICommand ScreenCaptureCommand { get; private set; }

        private void OnImportDocuments()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true, CheckFileExists = true };
            if (dialog.ShowDialog() == true)
            {
                foreach (var file in dialog.FileNames)
                    FolderMonitor.ImportFile(file, null, new FolderMonitorEntity());
            }
        }

        /// <summary>
        /// Imports the file the client's printer wrote, then removes it.
        /// </summary>
        public void ImportFromPrinter(string file)
        {
            if (FolderMonitor.ImportFile(file, null, new FolderMonitorEntity()))
                File.Delete(file);
        }
    }
}
