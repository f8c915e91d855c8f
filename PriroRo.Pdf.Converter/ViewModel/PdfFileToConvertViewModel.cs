using System;
using System.IO;
using GdPicture9;
using PriroRo.Pdf.Converter.Code;

namespace PriroRo.Pdf.Converter.ViewModel
{
    /// <summary>
    /// A PDF in the PDF-to-picture list, converted into one picture per page.
    /// </summary>
    public class PdfFileToConvertViewModel : FileToConvertViewModel
    {
        public PdfFileToConvertViewModel(string filePath) : base(filePath)
        {
        }

        /// <summary>
        /// Writes outputFolder\&lt;name&gt;_&lt;page&gt;.&lt;format&gt; for each page, rendered at the
        /// resolution in dots per inch; format is PNG, JPG, BMP or TIF.
        /// </summary>
        public void startConversion(string format, int resolution, string outputFolder)
        {
            Status = FILE_STATES.CONVERSION_IN_PROGRESS;
            var imageFormat = (format ?? "").ToUpperInvariant() == "JPG" ? DocumentFormat.DocumentFormatJPEG
                : (format ?? "").ToUpperInvariant() == "BMP" ? DocumentFormat.DocumentFormatBMP
                : (format ?? "").ToUpperInvariant() == "TIF" ? DocumentFormat.DocumentFormatTIFF
                : DocumentFormat.DocumentFormatPNG;
            var extension = imageFormat == DocumentFormat.DocumentFormatPNG ? "png" : format.ToLowerInvariant();
            var pdf = new GdPicturePDF();
            try
            {
                pdf.LoadFromFile(FilePath, false);
                for (int page = 1; page <= pdf.GetPageCount(); page++)
                {
                    pdf.SelectPage(page);
                    int image = pdf.RenderPageToGdPictureImage(resolution, false);
                    ApplicationHelper.GdPictureImagingInst.SaveToFile(image, Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(FilePath) + "_" + page + "." + extension), imageFormat);
                    ApplicationHelper.GdPictureImagingInst.ReleaseGdPictureImage(image);
                }
                Status = FILE_STATES.CONVERSION_COMPLETE;
            }
            catch (Exception)
            {
                Status = FILE_STATES.CONVERSION_ERROR;
            }
            finally
            {
                pdf.CloseDocument();
            }
        }
    }
}
