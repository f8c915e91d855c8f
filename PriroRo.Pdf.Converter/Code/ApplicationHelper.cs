using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using GdPicture9;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace PriroRo.Pdf.Converter.Code
{
    public static class ApplicationHelper
    {
        private static GdPictureImaging gdPictureImaging;

        /// <summary>
        /// Opens a web address with the shell (the default browser).
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Whether the text has the form of an activation code (groups of capitals and digits
        /// joined by dashes, ending in two characters and a digit); an empty one is refused.
        /// </summary>
        public static bool isRegistrationCode(string registrationCode)
        {
            registrationCode = (registrationCode ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(registrationCode))
            {
                throw new ArgumentNullException("Registration code is empty!");
            }
            return Regex.IsMatch(registrationCode, @"^([A-Z0-9]+)*-([A-Z0-9]{4})-([A-Z0-9]{4})*-([A-Z0-9]{4})-([A-Z0-9]{2})\d$");
        }

        public static bool FileIsPictureFormat(string fileName)
        {
            return PriroRo.Organizer.IDataAccess.Utilities.FileIsPictureFormat(fileName);
        }

        /// <summary>
        /// The one imaging object the program shares.
        /// </summary>
        public static GdPictureImaging GdPictureImagingInst
        {
            get { return gdPictureImaging ?? (gdPictureImaging = new GdPictureImaging()); }
        }

        /// <summary>
        /// Marks every page of a saved PDF with the program's name, across its foot.
        /// </summary>
        public static void AddWatermark(string pdfFile)
        {
            using (var document = PdfReader.Open(pdfFile, PdfDocumentOpenMode.Modify))
            {
                var font = new XFont("Arial", 10);
                foreach (PdfPage page in document.Pages)
                {
                    using (var graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                        graphics.DrawString(ApplicationLicense.ProductName, font, XBrushes.Gray,
                            new XRect(0, page.Height.Point - 20, page.Width.Point, 20), XStringFormats.Center);
                }
                document.Save(pdfFile);
            }
        }
    }
}
