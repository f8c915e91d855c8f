using PriroRo.Pdf.Converter.Code;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GdPicture9;
using Microsoft.Win32;
using O2S.Components.PDF4NET;
using static O2S.Components.PDF4NET.PDFFile;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace PriroRo.Pdf.Converter.ViewModel
{
	/// <summary>
	/// This class contains properties that a View can data bind to.
	/// <para>
	/// See http://www.galasoft.ch/mvvm
	/// </para>
	/// </summary>
	public class EditPdfPagesTabViewModel : ViewModelBase
	{
		#region Notifying Properties

		public const string PdfPagesPropertyName = "PdfPages";
		public const string IsBusyPropertyName = "IsBusy";
		public const string LoadedPdfFilePropertyName = "LoadedPdfFile";
		#endregion

		/// <summary>
		/// Initializes a new instance of the EditPdfPagesTabViewModel class.
		/// </summary>
		public EditPdfPagesTabViewModel()
		{
			_selectedPdfPages = new List<PdfPage>();
			_conversionBW = new BackgroundWorker();
			_LoadedPdfFile = "";

			// init collections
			_pdfPages = new ObservableCollection<PdfPage>();

			// initialize commands
			LoadPdfFileCommand = new RelayCommand(() => OnLoadPdfFile());
			ClearAllCommand = new RelayCommand(
			  () => OnClearAll(),
			  () => CanClearAll());
			DeleteSelectedPagesCommand = new RelayCommand(
			  () => OnDeleteSelectedPages(),
			  () => CanDeleteSelectedPages());
			SavePdfFileCommand = new RelayCommand(
			  () => OnSavePdfFile(),
			  () => CanSavePdfFile());

			// drop
			HandleDropCommand = new RelayCommand<DragEventArgs>((e) => { this.OnDrop(e); });
			SelectionChangedCommand = new RelayCommand<IList>((e) => { this.OnSelectedItemsChanged(e); });
		}
		private void OnSelectedItemsChanged(IList items)
		{
			// The list is rebuilt from the view's current selection rather than updated
			// incrementally, so it always mirrors what is selected.
			_selectedPdfPages.Clear();
			foreach (PdfPage page in items)
			{
				_selectedPdfPages.Add(page);
			}
		}

		#region Commands

		public RelayCommand<IList> SelectionChangedCommand { get; private set; }
		#region properties

		#region PdfPages properties
		private List<PdfPage> _selectedPdfPages;
		private ObservableCollection<PdfPage> _pdfPages;
		private BackgroundWorker _conversionBW;
		public ObservableCollection<PdfPage> PdfPages { get { return _pdfPages; } }
		#endregion

		#region loadedFile property
		private bool _IsBusy;
		/// <summary>
		///     Whether a background operation is running.
		/// </summary>
		public bool IsBusy
		{
			get { return _IsBusy; }

			set
			{
				if (_IsBusy == value) return;
				_IsBusy = value;
				// Notify bindings that the value has changed.
				RaisePropertyChanged(IsBusyPropertyName);
			}
		}

		private string _LoadedPdfFile;
		/// <summary>
		///     The loadedFile of the file. User
		/// </summary>
		public string LoadedPdfFile
		{
			get { return _LoadedPdfFile; }

			set
			{
				if (_LoadedPdfFile == value) return;
				_LoadedPdfFile = value;
				// Notify bindings that the value has changed.
				RaisePropertyChanged(LoadedPdfFilePropertyName);
			}
		}
		#endregion

		#endregion


		#region Load PDF File Command
		/// <summary>
		/// Gets the LoadPdfFileCommand.
		/// </summary>
		public RelayCommand LoadPdfFileCommand { get; private set; }

		private void OnLoadPdfFile()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter += Resources.Strings.pdf_files;
			dlg.Title = Resources.Strings.select_the_pdf;
			dlg.CheckFileExists = true;

			bool? result = dlg.ShowDialog();
			if (result == true)
			{
				LoadPdfFile(dlg.FileName);
			}
		}
		#endregion

		#region Clear all Command
		/// <summary>
		/// Gets the ClearAllCommand
		/// </summary>
		public RelayCommand ClearAllCommand { get; private set; }

		private void OnClearAll()
		{
			_pdfPages.Clear();

			// refresh
			RaisePropertyChanged(PdfPagesPropertyName);
		}

		private bool CanClearAll()
		{
			// Clearing is blocked while a worker runs because loading and saving read and fill the
			// same page list.
			return !_conversionBW.IsBusy && _pdfPages.Count > 0;
		}
		#endregion

		#region Delete Selected Pages Command
		/// <summary>
		/// Gets the DeleteSelected Command
		/// </summary>
		public RelayCommand DeleteSelectedPagesCommand { get; private set; }

		private void OnDeleteSelectedPages()
		{
			// The selection is copied first because removing items from the bound list can raise
			// selection changes that rewrite _selectedPdfPages during the loop.
			var arr = _selectedPdfPages.ToArray();
			for (var i = 0; i < arr.Length; i++)
			{
				var page = arr[i];
				// Pages are matched by OriginalPageNumber rather than by reference, and Single
				// throws if the number is absent or appears twice, so each loaded page must carry
				// a distinct number.
				_pdfPages.Remove(_pdfPages.Single(p => p.OriginalPageNumber == page.OriginalPageNumber));
			}

			// refresh
			RaisePropertyChanged(PdfPagesPropertyName);
		}

		private bool CanDeleteSelectedPages()
		{
			return !_conversionBW.IsBusy && _selectedPdfPages.Count > 0;
		}
		#endregion

		#region Save Pdf Command
		/// <summary>
		/// Gets teh SavePdfFileCommand Command.
		/// </summary>
		public RelayCommand SavePdfFileCommand { get; private set; }

		private bool CanSavePdfFile()
		{
			return _pdfPages.Count > 0 && !_conversionBW.IsBusy;
		}
		private void OnSavePdfFile()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter += Resources.Strings.pdf_files_no_asterisk;
			sfd.FileName = "document.pdf";
			sfd.DefaultExt = ".pdf";
			bool? result = sfd.ShowDialog();

			if (result == true)	//File save dialog
			{
				_conversionBW = new BackgroundWorker();
				_conversionBW.DoWork += delegate(object sender, DoWorkEventArgs args)
				{
					IsBusy = true;

					PDFFile.SerialNumber = Resources.Strings.serial_pdf4net;
					using (PDFDocument doc = new PDFDocument())
					{
						doc.DocumentInformation = new PDFDocumentInformation();
						doc.DocumentInformation.Author = System.Environment.UserName;
						doc.DocumentInformation.Creator = "O2S Ixrono";
						doc.DocumentInformation.Producer = "O2S Ixrono";
						// The source is reopened from LoadedPdfFile at save time, so the file must
						// still exist at that path until the save finishes.
						using (PDFFile f = PDFFile.FromFile(LoadedPdfFile))
						{
							foreach (PdfPage page in _pdfPages)
							{
								// OriginalPageNumber is the zero-based index recorded at load
								// time, so pages are copied in the current list order and deleted
								// pages are simply not copied.
								PDFImportedPage impPage = f.ExtractPage(page.OriginalPageNumber, true);

								doc.Pages.Add(impPage);
							}
							f.Close();
						}

						doc.Save(sfd.FileName);
					}

					//Agregar marca de agua
					ApplicationHelper.AddWatermark(sfd.FileName);

					MessageBox.Show("Archivo guardado exitosamente", "Guardar PDF", MessageBoxButton.OK, MessageBoxImage.Information);
				};
				// This runs on the UI thread, so busy state and command availability are restored
				// here whether or not the work failed.
				_conversionBW.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs args)
				{
					if (args.Error != null)
					{
						MessageBox.Show(Resources.Strings.an_error_occured + args.Error.Message, Resources.Strings.error, MessageBoxButton.OK, MessageBoxImage.Error);
					}
					IsBusy = false;
					this.SavePdfFileCommand.RaiseCanExecuteChanged();
				};
				// Calling this right after start lets the save button disable while the worker is
				// busy.
				_conversionBW.RunWorkerAsync();
				this.SavePdfFileCommand.RaiseCanExecuteChanged();
			}	//Termina if
		}
		#endregion

		#region Drop command
		/// <summary>
		/// Gets the HandleDropCommand.
		/// </summary>
		public RelayCommand<DragEventArgs> HandleDropCommand { get; private set; }

		private void OnDrop(DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// Note that you can have more than one file.
				string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
				foreach (string file in files)
				{
					// Only files ending in .pdf, in any letter case, are loaded; the first dropped PDF
					// starts a fresh load that clears the previous pages, and the others are not loaded.
					if (Path.GetExtension(file).ToLower().Equals(".pdf"))
					{
						LoadPdfFile(file);
					}
				}
			}
		}
		#endregion

		#region Load Pdf File Method
		private void LoadPdfFile(string filename)
		{
			// One load or save at a time, so the pages of two files never mix.
			if (_conversionBW.IsBusy)
				return;
			_pdfPages.Clear();
			// A new worker is created for every load, so the Can* checks only see the most recent
			// operation; loading again clears the pages shown before.
			_conversionBW = new BackgroundWorker();
			_conversionBW.DoWork += delegate(object sender, DoWorkEventArgs args)
			{
				IsBusy = true;

				GdPictureImaging gp = ApplicationHelper.GdPictureImagingInst;
				// Load a PDF document from the specified file path.
				GdPicturePDF pdfViewer = new GdPicturePDF();
				pdfViewer.LoadFromFile(filename, false);

				try
				{
					if (pdfViewer.IsEncrypted())
					{
						// An encrypted document stops the load; the exception reaches
						// RunWorkerCompleted as args.Error.
						throw new Exception("El PDF esta protegido. Desbloquelo primero con el modulo correspondiente");
					}
					else
					{
						// Get the number of pages.
						int pageCount = pdfViewer.GetPageCount();
						for (int i = 0; i < pageCount; i++)
						{
							// Select a page.
							pdfViewer.SelectPage(i + 1);

							// Pages are rendered at 72 DPI and reduced to fit 200 by 200, so
							// thumbnails stay small regardless of page size.
							int imgBkg = pdfViewer.RenderPageToGdPictureImage(72, false);
							int imgPdf = gp.CreateThumbnail(imgBkg, 200, 200);
							// We obtain the total bytes occupied by an array of bytes (ie: imgBytes)
							byte[] imgBytes = new byte[0];
							// the capacity is obtained in a variable (ie: lengthImg)
							int lengthImg = 0;
							// The array of bytes (ie: imgBytes) is filled with
							// the length (ie: lengthImg) needed. Our desired format.
							gp.SaveAsByteArray(imgPdf, ref imgBytes, ref lengthImg, DocumentFormat.DocumentFormatPNG, 80);
							// The memory is released.
							gp.ReleaseGdPictureImage(imgPdf);
							// Both the rendered page and its thumbnail are released each iteration so
							// native image handles do not build up over large documents.
							gp.ReleaseGdPictureImage(imgBkg);

							// The page number is captured while i is still the loop value, because
							// Invoke blocks until the add runs; OriginalPageNumber is zero-based, so
							// the first page is stored as 0.
							System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => _pdfPages.Add(new PdfPage { Thumbnail = imgBytes, OriginalPageNumber = i })));
						}
					}
				}
				finally
				{
					// The document is closed whether the load ends, stops at an encrypted file or fails
					// while rendering a page.
					pdfViewer.CloseDocument();
				}

			};
			_conversionBW.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs args)
			{
				// The file name is set first so that, on error, the later reset to "" is what
				// bindings finally see.
				LoadedPdfFile = filename;

				if (args.Error != null)
				{
					MessageBox.Show(Resources.Strings.error_opening_pdf + args.Error.Message, Resources.Strings.an_error_occured, MessageBoxButton.OK, MessageBoxImage.Error);
					// On failure the partly filled thumbnail list is discarded so the view never
					// shows pages of a document that cannot be saved.
					_pdfPages.Clear();
					LoadedPdfFile = "";
				}
				IsBusy = false;
				this.SavePdfFileCommand.RaiseCanExecuteChanged();
				RaisePropertyChanged(PdfPagesPropertyName);
			};
			_conversionBW.RunWorkerAsync();
			this.SavePdfFileCommand.RaiseCanExecuteChanged();
		}
		#endregion

		#endregion
	}
}
