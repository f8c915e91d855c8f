/*
 * Backs a WPF tab that collects PDF files and converts each one to an image format on a background
 * worker. Files enter the observable list through the open-file dialog or by drag-and-drop, and
 * leave through the remove or clear commands. Format, resolution, output-location choice and
 * custom folder are read from and written straight to the application settings, which are saved on
 * each change. Starting a conversion creates a fresh BackgroundWorker. Its IsBusy flag is checked
 * by the add, drop, remove, clear and start predicates, so the list is frozen during a run, and
 * completion re-raises CanExecuteChanged to re-enable starting.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using System.Windows.Controls;
using System.Collections;
using System;
using System.Threading.Tasks;
using PriroRo.Pdf.Converter.Properties;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;

namespace PriroRo.Pdf.Converter.ViewModel
{
    ///<summary>This class does the UI work for converting pdf files to an image format</summary>
    public class PdfToImageTabViewModel : ViewModelBase
    {
        ///<summary>The <see cref="FilesToConvert" /> property's name.</summary>
        public const string FilesToConvertPropertyName = "FilesToConvert";

        /// <summary>
        /// Backing list for FilesToConvert; the CollectionChanged handler is attached only to the
        /// instance created in the constructor.
        /// </summary>
        private ObservableCollection<PdfFileToConvertViewModel> _filesToConvert;

        /// <summary>
        /// Its IsBusy flag gates most commands; OnStartPdfConversion replaces it with a new
        /// instance for every run.
        /// </summary>
        private BackgroundWorker _conversionBW;

        /// <summary>
        /// Initializes a new instance of the PdfToImageTabViewModel class.
        /// </summary>
        public PdfToImageTabViewModel()
        {
            // Any add, remove or clear re-evaluates the start command, whose predicate needs at
            // least one file.
            _filesToConvert = new ObservableCollection<PdfFileToConvertViewModel>();
            _filesToConvert.CollectionChanged += _filesToConvert_CollectionChanged;
            // The CanExecute lambdas read _conversionBW when they are called, not now, so they
            // always see the current worker, including the ones OnStartPdfConversion creates
            // later.
            AddPdfFilesCommand = new RelayCommand(OnAddPdfFiles, () => !_conversionBW.IsBusy);
            ClearAllPdfFilesCommand = new RelayCommand(OnClearAllPdfFiles, CanClearAllPdfFiles);
            RemovePdfFileFromListCommand = new RelayCommand<System.Collections.IList>(OnRemovePdfFileFromList, CanRemovePdfFileFromList);
            // The bound selection string is written straight to OutputLocation, which persists it.
            OutputLocationChangedCommand = new RelayCommand<string>(selection => OutputLocation = selection);
            StartPdfConversionCommand = new RelayCommand(OnStartPdfConversion, CanStartPdfConversion);
            HandleDropCommand = new RelayCommand<System.Windows.DragEventArgs>(OnDrop, e => !_conversionBW.IsBusy);
            OpenCustomOutputFolderCommand = new RelayCommand(OnOpenCustomOutputFolder, CanOpenCustomOutputFolder);
            SelectCustomOutputFolderCommand = new RelayCommand(OnSelectCustomOutputFolder, CanSelectCustomOutputFolder);
            // An idle worker, so IsBusy is false until a conversion has been started.
            _conversionBW = new BackgroundWorker();
        }

        private void _filesToConvert_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the start predicate depends on the item count, so only that command is
            // refreshed here.
            StartPdfConversionCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Gets the FilesToConvert property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<PdfFileToConvertViewModel> FilesToConvert
        {
            get { return _filesToConvert; }
            set
            {
                // Assigning the same reference is ignored and raises no PropertyChanged.
                if (_filesToConvert == value)
                {
                    return;
                }
                _filesToConvert = value;
                RaisePropertyChanged(PdfToImageTabViewModel.FilesToConvertPropertyName);
            }
        }

        public RelayCommand AddPdfFilesCommand { get; private set; }

        /// <summary>
        /// Each selected file is inserted at index 0, so picking A, B and C in that dialog order
        /// lists them as C, B, A above the existing entries.
        /// </summary>
        private void OnAddPdfFiles()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter += ConverterVM.PDF_FILE_FILTER;
            openFileDialog.Multiselect = true;
            openFileDialog.Title = Properties.Resources.PdfToImage_Tab_Add_Pdf_Open_File_Dialog_Title;
            openFileDialog.CheckFileExists = true;

            try
            {
                if (openFileDialog.ShowDialog() == true)
                {
                    foreach (string f in openFileDialog.FileNames)
                    {
                        _filesToConvert.Insert(0, new PdfFileToConvertViewModel(f));
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions whose message contains the dialog error marker are reported in a
                // message box; any other is rethrown by the bare throw with its stack intact.
                if (ex.Message.Contains(ConverterVM.FILE_DIALOG_ERROR_STRING))
                {
                    MessageBox.Show(Properties.Resources.OpenFileDialog_Error_Message, Properties.Resources.OpenFileDialog_Error_Message_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    throw;
                }
            }
        }

        public RelayCommand ClearAllPdfFilesCommand { get; private set; }

        private void OnClearAllPdfFiles()
        {
            // Clearing raises CollectionChanged, which disables the start command because the
            // count drops to zero.
            _filesToConvert.Clear();
        }

        private bool CanClearAllPdfFiles()
        {
            return !_conversionBW.IsBusy;
        }

        public RelayCommand<System.Collections.IList> RemovePdfFileFromListCommand { get; private set; }

        private void OnRemovePdfFileFromList(System.Collections.IList list)
        {
            // OfType drops entries that are not file view models, and ToArray takes a snapshot
            // before any Remove, so the loop does not enumerate a selection that changes as items
            // leave the collection.
            foreach (PdfFileToConvertViewModel f in list.OfType<PdfFileToConvertViewModel>().ToArray())
            {
                _filesToConvert.Remove(f);
            }
        }

        private bool CanRemovePdfFileFromList(System.Collections.IList list)
        {
            // A null or empty selection disables the command, as does a running conversion.
            return list != null && list.Count > 0 && !_conversionBW.IsBusy;
        }

        public string ConvertPdfToImageFormat
        {
            // The format string lives in settings, and each conversion reads it again for every
            // file.
            get { return Settings.Default.DefaultConversionTypePdfToImage; }

            set
            {
                if (Settings.Default.DefaultConversionTypePdfToImage == value)
                {
                    return;
                }
                else
                {
                    // A null value is not stored, but because it differs from the stored format it
                    // still reaches the PropertyChanged call below.
                    if (value != null)
                    {
                        Settings.Default.DefaultConversionTypePdfToImage = value;
                        Settings.Default.Save();
                    }
                }

                RaisePropertyChanged("ConvertPdfToImageFormat");
            }
        }

        public int ConvertPdfToImageResolution
        {
            get { return Settings.Default.ConvertPdfToImageResolution; }

            set
            {
                if (Settings.Default.ConvertPdfToImageResolution == value)
                {
                    return;
                }

                // The resolution is persisted as given; no range is enforced here, so the value
                // reaches startConversion unchanged.
                Settings.Default.ConvertPdfToImageResolution = value;
                Settings.Default.Save();
                RaisePropertyChanged("ConvertPdfToImageResolution");
            }
        }

        ///<summary>The <see cref="OutputLocation" /> property's name.</summary>
        public const string OutputLocationPropertyName = "OutputLocation";

        public string OutputLocation
        {
            get { return Settings.Default.PdfConversionOutputType; }

            set
            {
                if (Settings.Default.PdfConversionOutputType == value)
                {
                    return;
                }

                Settings.Default.PdfConversionOutputType = value;
                Settings.Default.Save();
                // CustomOutputLocationSelected is computed from this value, so its change is
                // announced too.
                RaisePropertyChanged(OutputLocationPropertyName);
                RaisePropertyChanged(CustomOutputLocationSelectedPropertyName);
            }
        }

        public RelayCommand<string> OutputLocationChangedCommand { get; private set; }

        ///<summary>The <see cref="CustomOutputLocationSelected" /> property's name.</summary>
        public const string CustomOutputLocationSelectedPropertyName = "CustomOutputLocationSelected";

        ///<summary>Returns true if the Custom option is selected</summary>
        public bool CustomOutputLocationSelected { get { return OutputLocation == ConverterVM.PDF_OUTPUT_CUSTOM_LOCATION; } }

        public RelayCommand StartPdfConversionCommand { get; private set; }

        private bool CanStartPdfConversion()
        {
            // Needs at least one file and no run already in progress.
            return _filesToConvert.Count > 0 && !_conversionBW.IsBusy;
        }

        private void OnStartPdfConversion()
        {
            // A new worker per run means DoWork and RunWorkerCompleted are each attached once to
            // that worker rather than piling up on a reused one.
            _conversionBW = new BackgroundWorker();
            _conversionBW.DoWork += _conversionBW_DoWork;
            _conversionBW.RunWorkerCompleted += _conversionBW_RunWorkerCompleted;

            _conversionBW.RunWorkerAsync();

            // IsBusy is already true once RunWorkerAsync returns, so this refresh disables the
            // start button for the duration of the run.
            StartPdfConversionCommand.RaiseCanExecuteChanged();
        }

        public RelayCommand<System.Windows.DragEventArgs> HandleDropCommand { get; private set; }

        private void OnDrop(DragEventArgs e)
        {
            // A drop without FileDrop data is ignored.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[];
                foreach (var f in files)
                {
                    // The extension is lowercased before it is compared with the PDF extension
                    // constant; accepted files go to the top of the list, and other files are
                    // skipped silently.
                    if (Path.GetExtension(f).ToLower().Equals(ConverterVM.PDF_FILE_EXTENSION))
                    {
                        _filesToConvert.Insert(0, new PdfFileToConvertViewModel(f));
                    }
                }
            }
        }

        public const string CustomOutputFolderPropertyName = "CustomOutputFolder";

        ///<summary>Gets/Sets the path to the Custom Output folder</summary>
        public string CustomOutputFolder
        {
            // The folder is persisted in settings and used only when the custom output location is
            // chosen.
            get { return Settings.Default.PdfConversionOutputPath; }
            set
            {
                if (Settings.Default.PdfConversionOutputPath == value)
                {
                    return;
                }

                Settings.Default.PdfConversionOutputPath = value;
                Settings.Default.Save();
                RaisePropertyChanged(CustomOutputFolderPropertyName);
            }
        }

        public RelayCommand OpenCustomOutputFolderCommand { get; private set; }

        public RelayCommand SelectCustomOutputFolderCommand {get; private set;}

        #region Private Methods

        private bool CanSelectCustomOutputFolder()
        {
            // Folder selection is enabled only while the custom location is chosen.
            return OutputLocation == ConverterVM.PDF_OUTPUT_CUSTOM_LOCATION;
        }

        private void OnSelectCustomOutputFolder()
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowser.Description = Properties.Resources.Select_Custom_Output_Path_Dialog_Title;

            // Only an OK result stores the path; cancelling leaves the saved folder unchanged.
            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CustomOutputFolder = folderBrowser.SelectedPath;
            }
        }

        private bool CanOpenCustomOutputFolder()
        {
            // Requires the custom location, a non-blank path and a directory that exists on disk,
            // checked each time CanExecute is queried.
            return OutputLocation == ConverterVM.PDF_OUTPUT_CUSTOM_LOCATION && !string.IsNullOrWhiteSpace(CustomOutputFolder) && System.IO.Directory.Exists(CustomOutputFolder);
        }

        private void OnOpenCustomOutputFolder()
        {
            // The folder path is passed to the shell, which opens it in the file browser.
            Process.Start(new ProcessStartInfo(CustomOutputFolder));
        }

        private void _conversionBW_DoWork(object sender, DoWorkEventArgs args)
        {
            // The inner task converts files one after another in list order. For each file the
            // output folder is the PDF's own directory when the source location is chosen, and the
            // custom folder otherwise.
            Task conversionTask = Task.Factory.StartNew(() =>
            {
                string outputFolder;
                foreach (var file in _filesToConvert)
                {
                    if (OutputLocation == ConverterVM.PDF_OUTPUT_SOURCE_LOCATION)
                    {
                        outputFolder = Path.GetDirectoryName(file.FilePath);
                    }
                    else
                    {
                        outputFolder = CustomOutputFolder;
                    }

                    file.startConversion(ConvertPdfToImageFormat, ConvertPdfToImageResolution, outputFolder);
                }
            });
            // Blocks the worker thread until every file is done; a failure comes back from Wait as
            // an AggregateException, which the worker hands to RunWorkerCompleted as args.Error.
            conversionTask.Wait();

            // Reached only when every conversion returned without throwing; otherwise the
            // exception from Wait skips this box.
            MessageBox.Show(Properties.Resources.PDF_Convert_Complete_Message_Box, Properties.Resources.PDF_Convert_Complete_Message_Box_Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void _conversionBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                // GetBaseException unwraps the AggregateException from Wait so that the innermost
                // message is shown.
                MessageBox.Show(Resources.Strings.an_error_occured + args.Error.GetBaseException().Message, Resources.Strings.error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // The worker is no longer busy here, so the start command becomes available again.
            StartPdfConversionCommand.RaiseCanExecuteChanged();
        }

        #endregion
    }
}
