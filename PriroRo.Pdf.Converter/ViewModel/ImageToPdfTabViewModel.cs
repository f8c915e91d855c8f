/*
 * Backs a WPF tab that collects picture files and turns each into a PDF, optionally with OCR.
 * Files enter the observable list from an open-file dialog or a drag-and-drop, always inserted at
 * the front, and leave it through removal of a selection or a full clear; each change re-checks
 * whether conversion can start. Output mode, custom folder, OCR flag and OCR language are read
 * from and written straight to the application settings. Starting a conversion creates a fresh
 * BackgroundWorker whose work runs StartConversion on a task and waits for it, and the command
 * predicates read that worker's IsBusy. OcrLanguageSetting wraps a language code and supplies its
 * display text through ToString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using PriroRo.Pdf.Converter.Code;
using PriroRo.Pdf.Converter.Properties;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using System.ComponentModel;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Specialized;

namespace PriroRo.Pdf.Converter.ViewModel
{
    /// <summary>
    /// View model for the picture-to-PDF tab. It holds the file list, keeps the output and OCR
    /// choices in the application settings, and runs the conversion on a background worker. While
    /// the worker is busy, adding, dropping, clearing, removing and starting are disabled.
    /// </summary>
    public class ImageToPdfTabViewModel : ViewModelBase
    {
        #region Property names

        /// <summary>
        /// Names passed to RaisePropertyChanged so bindings on these properties refresh; each
        /// matches its property's name.
        /// </summary>
        public const string FilesToConvertPropertyName = "FilesToConvert";
        public const string OutputLocationPropertyName = "OutputLocation";
        public const string CustomOutputLocationSelectedPropertyName = "CustomOutputLocationSelected";
        public const string CustomOutputFolderPropertyName = "CustomOutputFolder";
        public const string PerformOcrPropertyName = "PerformOcr";

        #endregion
        #region Properties
        #region Files to Convert

        /// <summary>
        /// Created in the constructor, which subscribes to its CollectionChanged; the add, drop,
        /// remove and clear handlers all use this field directly rather than the property.
        /// </summary>
        ObservableCollection<ImageFileToConvertViewModel> _filesToConvert;

        public ObservableCollection<ImageFileToConvertViewModel> FilesToConvert
        {
            get { return _filesToConvert; }
            set
            {
                // Reference check: assigning the same collection raises no notification.
                if (_filesToConvert == value)
                {
                    return;
                }
                _filesToConvert = value;
                RaisePropertyChanged(FilesToConvertPropertyName);
            }
        } 

        #endregion
        #region AddImageFilesCommand

        public RelayCommand AddImageFilesCommand { get; private set; }

        private void OnAddImageFiles()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Filter is built as description|pattern pairs joined by "|"; the first pair lists
            // every supported picture extension and is the one preselected, then one pair per
            // format and a catch-all.
            dlg.Filter += "Supported Graphics Files|*.jpg;*.gif;*.jpeg;*.png;*.bmp;*.tif;*.tiff" + "|" +
                  "JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|" +
                  "GIF (*.gif)|*.gif|" + "PNG (*.png)|*.png|" + "BMP (*.bmp)|*.bmp|" + "TIFF (*.tif;*.tiff)|*.tif;*.tiff|" +
                  "All files (*.*)|*.*";
            dlg.Multiselect = true;
            dlg.Title = "Please select atleast one PICTURE file to convert";
            // Makes the dialog reject names of files that do not exist.
            dlg.CheckFileExists = true;
            try
            {
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    foreach (string fileName in dlg.FileNames)
                    {
                        // Each chosen file goes to index 0, so the batch lands at the top in
                        // reverse of FileNames order: picking a, b, c leaves c, b, a ahead of
                        // earlier entries.
                        _filesToConvert.Insert(0, new ImageFileToConvertViewModel(fileName));
                    }
                }
            }
            catch (Exception ex)
            {
                // Only an exception whose message contains this German fragment is handled, with a
                // German error box about file selection; any other exception is rethrown by the
                // bare throw, keeping its stack.
                if (ex.Message.Contains("Initialisierung des Steuerelements"))
                {
                    MessageBox.Show(
                     "Versuchen Sie mehrere Dateien auf ein mal. Manchmal hilft zunächst eine Datei auszuwählen!", "Initialisierungsfehler!",
                           MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                    throw;
            }
        }


        #endregion
        #region ClearAllImageFilesCommand

        public RelayCommand ClearAllImageFilesCommand { get; private set; }

        private void OnClearAllImageFiles()
        {
            // Clear raises CollectionChanged, which disables the start command once the list is
            // empty.
            _filesToConvert.Clear();
        }

        private bool CanClearAllImageFiles()
        {
            return !_conversionBW.IsBusy;
        }


        #endregion
        #region RemoveImageFileFromListCommand

        public RelayCommand<IList> RemoveImageFileFromListCommand { get; private set; }

        private void OnRemoveImageFileFromList(IList list)
        {
            // Copying to an array first means the loop does not enumerate the passed list while
            // items leave the collection, which matters if that list reflects the collection.
            // OfType skips nulls and entries of other types.
            var enumerable = list.OfType<ImageFileToConvertViewModel>().ToArray();
            foreach (var item in enumerable)
            {
                _filesToConvert.Remove(item);
            }
        }

        private bool CanRemoveImageFileFromList(IList list)
        {
            // A null or empty selection, or a running conversion, disables removal.
            return (list != null && list.Count != 0) && !_conversionBW.IsBusy;
        }


        #endregion
        #region OutputLocation

        public string OutputLocation
        {
            // The mode is stored in settings as a string code; StartConversion treats "FI" as
            // next-to-source, and CustomOutputLocationSelected treats "CSPI" as custom.
            get { return Properties.Settings.Default.ImageConversionOutputType; }
            set
            {
                // An equal value returns early, so settings are not saved and no change events
                // fire.
                if (Properties.Settings.Default.ImageConversionOutputType == value)
                {
                    return;
                }
                Properties.Settings.Default.ImageConversionOutputType = value;
                Properties.Settings.Default.Save();
                RaisePropertyChanged(OutputLocationPropertyName);
                // CustomOutputLocationSelected is derived from this value, so its binding is
                // notified too.
                RaisePropertyChanged(CustomOutputLocationSelectedPropertyName);
            }
        }

        /// <summary>
        /// Receives the chosen mode code as parameter; the constructor's lambda just assigns it to
        /// OutputLocation.
        /// </summary>
        public RelayCommand<string> OutputLocationChangedCommand { get; private set; }

        #endregion
        #region CustomOutputLocationSelected

        public bool CustomOutputLocationSelected
        {
            // True only for "CSPI"; any other code yields false, though StartConversion still uses
            // the custom folder for every code other than "FI".
            get { return (OutputLocation == "CSPI"); }
        }

        #endregion
        #region StartImageConversionCommand

        public RelayCommand StartImageConversionCommand { get; private set; }

        private bool CanStartImageConversion()
        {
            return (_filesToConvert.Count != 0) && !_conversionBW.IsBusy;
        }

        private void OnStartImageConversion()
        {
            // A new worker per run keeps the handlers below attached once to this worker instead
            // of piling up on a reused one; the command predicates read the field, so they see
            // this worker's IsBusy.
            _conversionBW = new BackgroundWorker();
            _conversionBW.DoWork += (sender, args) =>
             {
                 // StartConversion runs on a separate task while the worker thread blocks on Wait;
                 // an exception in the task comes out of Wait as an AggregateException, ending
                 // DoWork before the completion box and reaching RunWorkerCompleted as args.Error.
                 Task startConversionTask = Task.Factory.StartNew(StartConversion);
                 startConversionTask.Wait();
                 MessageBox.Show("Die Konvertierung wurde abgeschlossen!", "Konvertierung", MessageBoxButton.OK, MessageBoxImage.Information);
             };
            _conversionBW.RunWorkerCompleted += (sender, args) =>
            {
                if (args.Error != null)
                {
                    // GetBaseException unwraps the AggregateException from Wait so the innermost
                    // message follows the localized prefix.
                    MessageBox.Show(Resources.Strings.an_error_occured + args.Error.GetBaseException().Message, Resources.Strings.error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // IsBusy is false again here, so this re-enables starting; only this command is
                // refreshed.
                StartImageConversionCommand.RaiseCanExecuteChanged();
            };
            _conversionBW.RunWorkerAsync();
            // RunWorkerAsync has set IsBusy, so this refresh disables starting during the run.
            StartImageConversionCommand.RaiseCanExecuteChanged();
        }

        private void StartConversion()
        {
            // This runs off the UI thread over the live collection. Adding, dropping, clearing and
            // removing are blocked while the worker is busy so the list stays unchanged during the loop.
            foreach (var imageFile in _filesToConvert)
            {
                string outputDir;

                // Read from settings for each file; "FI" writes each PDF into its source file's
                // folder, any other code uses CustomOutputFolder, even when that is blank.
                if (OutputLocation == "FI")
                {
                    // Example: C:\scans\a.png gives C:\scans.
                    outputDir = System.IO.Path.GetDirectoryName(imageFile.FilePath);
                }
                else
                {
                    outputDir = CustomOutputFolder;
                }

                // Each file's own view model does the conversion with the folder, OCR flag and
                // language code; files are handled one after another in list order, most recently
                // added first.
                imageFile.startConversion(outputDir, PerformOcr, SelectedOcrLanguage);
            }
        }


        #endregion

        #region HandleDropCommand

        public RelayCommand<DragEventArgs> HandleDropCommand { get; private set; }

        private void OnDrop(DragEventArgs e)
        {
            // Drops that carry no file data are ignored.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // autoConvert true lets data in a convertible format come out as file paths; paths
                // that ApplicationHelper.FileIsPictureFormat rejects are skipped without notice.
                var data = e.Data.GetData(DataFormats.FileDrop, true) as String[];
                foreach (var file in data)
                {
                    if (ApplicationHelper.FileIsPictureFormat(file))
                    {
                        // Same front insertion as the dialog, so dropped files appear reversed at
                        // the top.
                        _filesToConvert.Insert(0, new ImageFileToConvertViewModel(file));
                    }
                }
            }
        }


        #endregion
        #region CustomOutputFolder

        public string CustomOutputFolder
        {
            // Stored in settings; the setter skips unchanged values and saves on every real
            // change.
            get { return Properties.Settings.Default.ImageConversionOutputPath; }
            set
            {
                if (Properties.Settings.Default.ImageConversionOutputPath == value)
                {
                    return;
                }
                Properties.Settings.Default.ImageConversionOutputPath = value;
                Properties.Settings.Default.Save();
                RaisePropertyChanged(CustomOutputFolderPropertyName);
            }
        }

        #endregion

        #region PerformOcr

        public bool PerformOcr
        {
            get { return Properties.Settings.Default.ImageConversionPerformOCR; }
            set
            {
                // Unchanged values return early without saving or notifying.
                if (Properties.Settings.Default.ImageConversionPerformOCR == value)
                {
                    return;
                }
                Properties.Settings.Default.ImageConversionPerformOCR = value;
                Properties.Settings.Default.Save();
                RaisePropertyChanged(PerformOcrPropertyName);
            }
        }


        #endregion

        #region OpenCustomOutputFolderCommand

        public RelayCommand OpenCustomOutputFolderCommand { get; private set; }

        #endregion

        #region SelectCustomOutputFolderCommand

        public RelayCommand SelectCustomOutputFolderCommand { get; private set; }

        private bool CanSelectCustomOutputFolder()
        {
            // Choosing a folder is enabled only in the "CSPI" mode.
            return (OutputLocation == "CSPI");
        }


        private void OnSelectCustomOutputFolder()
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowseDialog = new System.Windows.Forms.FolderBrowserDialog();

            folderBrowseDialog.Description = "Select Deposit Folder";
            // Cancelling the dialog leaves the stored folder unchanged.
            if (System.Windows.Forms.DialogResult.OK == folderBrowseDialog.ShowDialog())
            {
                CustomOutputFolder = folderBrowseDialog.SelectedPath;
            }
        }


        private bool CanOpenCustomOutputFolder()
        {
            // Opening needs the "CSPI" mode plus a non-blank path that exists on disk when
            // checked.
            return ((OutputLocation == "CSPI")
                && !string.IsNullOrWhiteSpace(CustomOutputFolder)
                && System.IO.Directory.Exists(CustomOutputFolder));
        }

        private void OnOpenCustomOutputFolder()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(CustomOutputFolder));
        }


        #endregion

        #region Supported Ocr Languages

        public List<OcrLanguageSetting> SupportedOcrLanguages
        {
            get
            {
                // A new list is built on each read, with five codes in fixed order; "deu" and
                // "ger" are offered as separate entries.
                List<OcrLanguageSetting> supportedOcrLanguages = new List<OcrLanguageSetting>();

                supportedOcrLanguages.Add(new OcrLanguageSetting(@"deu"));
                supportedOcrLanguages.Add(new OcrLanguageSetting(@"ger"));
                supportedOcrLanguages.Add(new OcrLanguageSetting(@"eng"));
                supportedOcrLanguages.Add(new OcrLanguageSetting(@"fra"));
                supportedOcrLanguages.Add(new OcrLanguageSetting(@"spa"));

                return supportedOcrLanguages;
            }
        }

        #endregion

        #region Properties.Settings handle Ocr language

        public string SelectedOcrLanguage
        {
            // Holds the language code (for example "eng"), not its display name.
            get { return Properties.Settings.Default.ImageConversionOcrLang; }
            set
            {
                // No equality check and no change notification: every assignment saves settings,
                // and bindings are not told of changes made here.
                Properties.Settings.Default.ImageConversionOcrLang = value;
                Properties.Settings.Default.Save();
            }
        }

        #endregion
        #endregion
        #region Constructor(s)
        private BackgroundWorker _conversionBW;

        public ImageToPdfTabViewModel()
        {
            // Created up front so the IsBusy checks in the command predicates have a worker before
            // the first conversion; each start replaces it.
            _conversionBW = new BackgroundWorker();
            _filesToConvert = new ObservableCollection<ImageFileToConvertViewModel>();
            _filesToConvert.CollectionChanged += _filesToConvert_CollectionChanged;
            // Add and drop use inline predicates that only check IsBusy.
            AddImageFilesCommand = new RelayCommand(OnAddImageFiles, () => !_conversionBW.IsBusy);
            ClearAllImageFilesCommand = new RelayCommand(OnClearAllImageFiles, CanClearAllImageFiles);
            RemoveImageFileFromListCommand = new RelayCommand<IList>(OnRemoveImageFileFromList, CanRemoveImageFileFromList);
            // No predicate, so the mode can change even during a conversion; StartConversion reads
            // it anew for each file.
            OutputLocationChangedCommand = new RelayCommand<string>(selection => { OutputLocation = selection; });
            StartImageConversionCommand = new RelayCommand(OnStartImageConversion, CanStartImageConversion);
            HandleDropCommand = new RelayCommand<DragEventArgs>(OnDrop, e => !_conversionBW.IsBusy);
            OpenCustomOutputFolderCommand = new RelayCommand(OnOpenCustomOutputFolder, CanOpenCustomOutputFolder);
            SelectCustomOutputFolderCommand = new RelayCommand(OnSelectCustomOutputFolder, CanSelectCustomOutputFolder);
        }

        void _filesToConvert_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Start depends on the count, so each add, remove or clear re-checks it: adding the
            // first file enables it, clearing disables it.
            StartImageConversionCommand.RaiseCanExecuteChanged();
        }

        #endregion
    }

    /// <summary>
    /// Pairs a stored OCR language code with the text shown for it.
    /// </summary>
    public class OcrLanguageSetting
    {
        public String Value { get; set; }

        public OcrLanguageSetting(String value)
        {
            Value = value;
        }

        public override string ToString()
        {
            string ret;

            // Known codes map to display names; any other code is shown unchanged, so "ita"
            // displays as "ita".
            switch (Value)
            {
                case "deu":
                    ret = @"Deutsch";
                    break;
                case "ger":
                    ret = @"German";
                    break;
                case "fra":
                    ret = @"Fran√ßais";
                    break;
                case "spa":
                    ret = @"Espa&#241;ol";
                    break;
                case "eng":
                    ret = @"English";
                    break;
                default:
                    ret = Value;
                    break;
            }

            return ret;
        }
    }
}
