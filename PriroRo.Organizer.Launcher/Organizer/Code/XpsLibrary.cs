using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Windows.Media.Imaging;
using System.IO.Packaging;
using GdPicture10;

namespace PriroRo.Organizer.Code
{
	/// <summary>
	/// Provides an utility class to use Xps based functions
	/// </summary>
	static class XpsLibrary
	{
        
        /// <summary>
        /// Creates a new XPS Document out of all images of the give image
        /// </summary>
        /// <param name="xpsFileName"></param>
        /// <param name="pages"></param>
        /// <param name="gdPicImg"></param>
		public static void CreateXPSDocument(string xpsFileName, int[] pages, GdPicture10.GdPictureImaging gdPicImg)
		{
			// xps document must be an .xps file extension
			using (Package package = Package.Open(xpsFileName, System.IO.FileMode.Create))
			{
				// create xps document
				XpsDocument xpsDocument = new XpsDocument(package);
				// create fixed document sequence
				IXpsFixedDocumentSequenceWriter fixedDocumentSequenceWriter = xpsDocument.AddFixedDocumentSequence();
				// create fixed document around sequence
				IXpsFixedDocumentWriter fixedDocumentWriter = fixedDocumentSequenceWriter.AddFixedDocument();

				// now write images to fixed pages
				foreach (int item in pages)
				{
					// get image stream from GdPicture component
					Stream imageStream = new System.IO.MemoryStream();
					// save image to stream
					gdPicImg.SaveAsStream(item, imageStream, GdPicture10.DocumentFormat.DocumentFormatPNG, 80);
					// set stream position to first byte
					imageStream.Seek(0, System.IO.SeekOrigin.Begin);

					IXpsFixedPageWriter fixedPageWriter = fixedDocumentWriter.AddFixedPage();

					// The page resources must be added before the page markup is written,
					// because the markup refers to the image part by the Uri it receives here.
					var resources = AddPageResources(fixedPageWriter, ref imageStream);
					// set stream position to first byte
					imageStream.Seek(0, System.IO.SeekOrigin.Begin);
					// The same stream is read a second time here, to measure the image, so its
					// position has to be back at the first byte first.
					WritePageContent(fixedPageWriter.XmlWriter, resources, ref imageStream);

					// write all changes and close x.p.s. fixed page writer
					fixedPageWriter.Commit();
				}

				// Commits go from the inside out: the pages first, then the document, then the
				// sequence, so each container is finished after everything inside it.
				fixedDocumentWriter.Commit();
				fixedDocumentSequenceWriter.Commit();

				xpsDocument.Close();
			}
		}

		/// <summary>
		/// Writes xps resources to the xps output dictionary
		/// </summary>
		/// <param name="fixedPageWriter"></param>
		/// <param name="imageStream"></param>
		/// <returns></returns>
		private static Dictionary<string, List<XpsResource>> AddPageResources(IXpsFixedPageWriter fixedPageWriter, ref Stream imageStream)
		{
			Dictionary<string, List<XpsResource>> results = new Dictionary<string, List<XpsResource>>();
			List<XpsResource> imageResources = new List<XpsResource>();

			// The part is declared as a PNG image, as the bytes copied into it are the PNG written
			// by SaveAsStream above.
			XpsImage imagePart = fixedPageWriter.AddImage(XpsImageType.PngImageType);
			// write image to part
			WriteToStream(imagePart.GetStream(), ref imageStream);
			// The image part is committed before the page is written, so it is complete when
			// the page markup refers to it.
			imagePart.Commit();
			imageResources.Add(imagePart);

			results.Add(TextResources.StringTable.Get(38698), imageResources);
			return results;
		}

		/// <summary>
		/// write page layout and content to x.p.s. xml
		/// </summary>
		/// <param name="xmlWriter"></param>
		/// <param name="resources"></param>
		/// <param name="imageStream"></param>
		private static void WritePageContent(System.Xml.XmlWriter xmlWriter, Dictionary<string, List<XpsResource>> resources, ref Stream imageStream)
		{
			// This looks up the list stored by AddPageResources under the same string table
			// key; if the keys differ, the indexer throws KeyNotFoundException.
			List<XpsResource> imageResources = resources[TextResources.StringTable.Get(38698)];
			BitmapImage img = new BitmapImage();
			img.BeginInit();
			img.StreamSource = imageStream;
			// OnLoad decodes the whole stream during EndInit, so Width and Height are ready
			// below and the image keeps no hold on the stream.
			img.CacheOption = BitmapCacheOption.OnLoad;
			img.EndInit();

			xmlWriter.WriteStartElement(TextResources.StringTable.Get(38718));
			// Width and Height are written with the invariant culture so a decimal point stays
			// a dot in the XML whatever the user's locale.
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(38740), img.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(38754), img.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(38770), TextResources.StringTable.Get(38784));
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(38868), TextResources.StringTable.Get(38888));
			xmlWriter.WriteStartElement(TextResources.StringTable.Get(25608));
			// The value is built from the image size; for a 600 by 800 image the numbers 600
			// and 800 are put between the fixed string table pieces.
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(38902), TextResources.StringTable.Get(38914) + img.Width.ToString(System.Globalization.CultureInfo.InvariantCulture) + TextResources.StringTable.Get(38934) + img.Height.ToString(System.Globalization.CultureInfo.InvariantCulture) + TextResources.StringTable.Get(38944));
			xmlWriter.WriteStartElement(TextResources.StringTable.Get(38960));
			xmlWriter.WriteStartElement(TextResources.StringTable.Get(38982));
			// Only the first resource in the list is used; AddPageResources always stores
			// exactly one image.
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(2372), imageResources[0].Uri.ToString());
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(39006), TextResources.StringTable.Get(25336));
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(39026), TextResources.StringTable.Get(39046) + img.Width.ToString(System.Globalization.CultureInfo.InvariantCulture) + TextResources.StringTable.Get(7498) + img.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(39058), TextResources.StringTable.Get(39088));
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(39108), TextResources.StringTable.Get(39046) + img.Width.ToString(System.Globalization.CultureInfo.InvariantCulture) + TextResources.StringTable.Get(7498) + img.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
			xmlWriter.WriteAttributeString(TextResources.StringTable.Get(39126), TextResources.StringTable.Get(39088));
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes the image stream
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="imageStream"></param>
		private static void WriteToStream(Stream stream, ref Stream imageStream)
		{
			//now stream data to resource stream
			byte[] buffer = new byte[4096];
			int byteCount = 0;

			//reset stream position
			imageStream.Seek(0, System.IO.SeekOrigin.Begin);

			// This copies in 4096-byte blocks until Read returns 0, so an image of any size is
			// copied whole; an empty stream writes nothing.
			while ((byteCount = imageStream.Read(buffer, 0, 4096)) > 0)
			{
				stream.Write(buffer, 0, byteCount);
			}
		}

		/// <summary>
		/// Creates a new XPS Thumbnail of the Document
		/// </summary>
		/// <param name="size"></param>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static byte[] CreateThumbnailFromXps(int size, string filePath)
        {
			byte[] returnValue = null;
			// WPF document, imaging and encoder objects need a single-threaded apartment, so the
			// work runs on a dedicated STA thread and the caller blocks on Join until it ends; an
			// exception thrown inside the lambda is thrown again to this caller.
			ExceptionDispatchInfo error = null;
			Thread thr = new Thread(() => { try { returnValue = ExtractThumbnail(size, filePath); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } });
			thr.SetApartmentState(ApartmentState.STA);
			thr.Start();
			thr.Join();
			if (error != null)
				error.Throw();
			return returnValue;
		}

		/// <summary>
		/// Creates thumbnail from the xps file
		/// </summary>
		/// <param name="size"></param>
		/// <param name="filePath"></param>
		/// <returns></returns>
		private static byte[] ExtractThumbnail(int size, string filePath)
        {
			XpsDocument xps = new XpsDocument(filePath, System.IO.FileAccess.Read);
			// Only page 0 is rendered; a document with no pages makes GetPage fail here.
			DocumentPage docPage = xps.GetFixedDocumentSequence().DocumentPaginator.GetPage(0);
			BitmapSource bms = VisualHelper.CreateBitmapFromVisual(docPage.Size.Width, docPage.Size.Height, docPage.Visual, true);
			xps.Close();
			PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
			pngBitmapEncoder.Frames.Add(BitmapFrame.Create(bms));
			MemoryStream memStrm = new MemoryStream();
			pngBitmapEncoder.Save(memStrm);
			// Each WPF encoder is bound to the dispatcher of the thread that made it; shutting
			// that dispatcher down here lets the worker thread end cleanly.
			if (pngBitmapEncoder.Dispatcher.Thread.IsAlive)
			{
				pngBitmapEncoder.Dispatcher.InvokeShutdown();
			}

			// use GdPicture
			GdPictureImaging gdPicImg = ApplicationHelper.GdPictureImagingInst;
			// memStrm is rewound after Save, so GdPicture reads it from the first byte.
			memStrm.Position = 0;
			int imgID = gdPicImg.CreateGdPictureImageFromStream(memStrm);

			// The thumbnail fits within a square of size by size pixels, for example 128 by
			// 128.
			int tmpID = gdPicImg.CreateThumbnail(imgID, size, size);
			// save image as binary
			byte[] imageData = new byte[0];
            int length = 0;

            gdPicImg.SaveAsByteArray(tmpID, ref imageData, ref length, DocumentFormat.DocumentFormatPNG, 60);

            // Both GdPicture images are released after the bytes are saved; a failure earlier
            // leaves them allocated.
            gdPicImg.ReleaseGdPictureImage(imgID);
            gdPicImg.ReleaseGdPictureImage(tmpID);
            return imageData;
		}

		/// <summary>
		/// Creats a new PDF out of the given xps document
		/// </summary>
		/// <param name="xpsFilePath"></param>
		/// <param name="pdfFilePath"></param>
		public static void CreatePdfFromXps(string xpsFilePath, string pdfFilePath)
        {
			// WPF rendering of XPS pages needs an STA thread, so the whole conversion runs on its
			// own thread and Join makes the call synchronous for the caller, who gets its exception.
			ExceptionDispatchInfo error = null;
			Thread thr = new Thread(() =>
			{
				try
				{
					GdPictureImaging gdImaging = ApplicationHelper.GdPictureImagingInst;

					GdPicturePDF pdfManager = new GdPicturePDF();
					pdfManager.NewPDF();
					// No measurement unit is set on purpose, and AddImageFromGdPictureImage then sets
					// each PDF page's size from its image.
					pdfManager.SetMeasurementUnit(PdfMeasurementUnit.PdfMeasurementUnitUndefined);

					XpsDocument xps = new XpsDocument(xpsFilePath, System.IO.FileAccess.Read);
					FixedDocumentSequence docSeq = xps.GetFixedDocumentSequence();
					// Pages go into the PDF in the order of the XPS sequence, one image page for each
					// XPS page.
					for (int i = 0; i < docSeq.DocumentPaginator.PageCount; i++)
					{
						DocumentPage docPage = docSeq.DocumentPaginator.GetPage(i);

						BitmapSource bms = VisualHelper.CreateBitmapFromVisual(docPage.Size.Width, docPage.Size.Height, docPage.Visual, true);
						BmpBitmapEncoder bitmapEncoder = new BmpBitmapEncoder();
						bitmapEncoder.Frames.Add(BitmapFrame.Create(bms));
						MemoryStream memStrm = new MemoryStream();
						bitmapEncoder.Save(memStrm);
						if (bitmapEncoder.Dispatcher.Thread.IsAlive)
						{
							bitmapEncoder.Dispatcher.InvokeShutdown();
						}
						memStrm.Position = 0;
						var imgId = gdImaging.CreateGdPictureImageFromStream(memStrm);

						pdfManager.AddImageFromGdPictureImage(imgId, false, true);
                        // Each page image is released once it has been added to the PDF, so memory
                        // does not build up over long documents.
                        gdImaging.ReleaseGdPictureImage(imgId);
                    }

					pdfManager.SaveToFile(pdfFilePath);
					xps.Close();
				}
				catch (Exception e)
				{
					error = ExceptionDispatchInfo.Capture(e);
				}
			});
			thr.SetApartmentState(ApartmentState.STA);
			thr.Start();
			thr.Join();
			if (error != null)
				error.Throw();
		}
	}
}
