using System;
using System.IO;
using GdPicture9;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PriroRo.Pdf.Converter.Code;

namespace PriroRo.Pdf.Converter.ViewModel
{
    /// <summary>
    /// A picture in the picture-to-PDF list, converted into a PDF of the same name with the picture
    /// as its page.
    /// </summary>
    public class ImageFileToConvertViewModel : FileToConvertViewModel
    {
        public ImageFileToConvertViewModel(string filePath) : base(filePath)
        {
        }

        /// <summary>
        /// Writes outputDirectory\&lt;name&gt;.pdf with the picture filling its page. With OCR, the
        /// recognised text (in the language given) lies on the page, invisible.
        /// </summary>
        public void startConversion(string outputDirectory, bool performOcr, string ocrLanguage)
        {
            Status = FILE_STATES.CONVERSION_IN_PROGRESS;
            try
            {
                // PDFsharp reads only JPEG, PNG and BMP; System.Drawing reads every picture the list
                // takes (GIF and TIFF too) and hands it on as PNG.
                var picture = new MemoryStream();
                using (var bitmap = new System.Drawing.Bitmap(FilePath))
                    bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
                using (var document = new PdfDocument())
                using (var image = XImage.FromStream(picture))
                {
                    var page = document.AddPage();
                    page.Width = XUnit.FromPoint(image.PointWidth);
                    page.Height = XUnit.FromPoint(image.PointHeight);
                    using (var graphics = XGraphics.FromPdfPage(page))
                    {
                        graphics.DrawImage(image, 0, 0, image.PointWidth, image.PointHeight);
                        if (performOcr)
                        {
                            var text = ApplicationHelper.GdPictureImagingInst.OCRTesseractDoOCR(FilePath, ocrLanguage);
                            if (!string.IsNullOrWhiteSpace(text))
                                graphics.DrawString(text, new XFont("Arial", 10), XBrushes.Transparent, new XRect(0, 0, image.PointWidth, image.PointHeight), XStringFormats.TopLeft);
                        }
                    }
                    document.Save(Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(FilePath) + ".pdf"));
                }
                Status = FILE_STATES.CONVERSION_COMPLETE;
            }
            catch (Exception)
            {
                Status = FILE_STATES.CONVERSION_ERROR;
            }
        }
    }
}
