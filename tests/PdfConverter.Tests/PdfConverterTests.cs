using System;
using System.IO;
using System.Linq;
using O2S.Components.PDF4NET;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PriroRo.Pdf.Converter.Code;
using PriroRo.Pdf.Converter.ViewModel;
using Xunit;
using static O2S.Components.PDF4NET.PDFFile;

namespace PdfConverter.Tests
{
    /// <summary>
    /// What of the PDF converter runs without WPF: its conversions, the page copy its Edit tab
    /// saves with, the activation code check and the licence check.
    /// </summary>
    public class PdfConverterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "converter-" + Guid.NewGuid().ToString("N"));

        public PdfConverterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A 24-bit BMP of one colour.
        /// </summary>
        private string Picture(string name, int width, int height)
        {
            int stride = (width * 3 + 3) & ~3, size = 54 + stride * height;
            var bytes = new byte[size];
            bytes[0] = (byte)'B'; bytes[1] = (byte)'M';
            BitConverter.GetBytes(size).CopyTo(bytes, 2);
            BitConverter.GetBytes(54).CopyTo(bytes, 10);
            BitConverter.GetBytes(40).CopyTo(bytes, 14);
            BitConverter.GetBytes(width).CopyTo(bytes, 18);
            BitConverter.GetBytes(height).CopyTo(bytes, 22);
            BitConverter.GetBytes((short)1).CopyTo(bytes, 26);
            BitConverter.GetBytes((short)24).CopyTo(bytes, 28);
            for (int i = 54; i < size; i++)
                bytes[i] = 0x80;
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// The picture of a BMP written again in another format.
        /// </summary>
        private string Picture(string name, int width, int height, System.Drawing.Imaging.ImageFormat format)
        {
            var path = Path.Combine(folder, name);
            using (var bitmap = new System.Drawing.Bitmap(Picture(name + ".bmp", width, height)))
                bitmap.Save(path, format);
            return path;
        }

        [Fact]
        public void EachPictureBecomesAPdfPageOfItsSize()
        {
            var gif = Picture("three.gif", 72, 144, System.Drawing.Imaging.ImageFormat.Gif);
            var tiff = Picture("four.tif", 144, 72, System.Drawing.Imaging.ImageFormat.Tiff);
            foreach (var picture in new[] { Picture("one.bmp", 72, 144), Picture("two.bmp", 144, 72), gif, tiff })
            {
                var file = new ImageFileToConvertViewModel(picture);
                file.startConversion(folder, false, "eng");
                Assert.Equal(PriroRo.Pdf.Converter.Code.FILE_STATES.CONVERSION_COMPLETE, file.Status);
            }
            using (var one = PdfReader.Open(Path.Combine(folder, "one.pdf"), PdfDocumentOpenMode.Import))
            using (var two = PdfReader.Open(Path.Combine(folder, "two.pdf"), PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, one.PageCount);
                Assert.Equal(1, two.PageCount);
                Assert.True(one.Pages[0].Height.Point > one.Pages[0].Width.Point);
                Assert.True(two.Pages[0].Width.Point > two.Pages[0].Height.Point);
            }
            using (var three = PdfReader.Open(Path.Combine(folder, "three.pdf"), PdfDocumentOpenMode.Import))
            using (var four = PdfReader.Open(Path.Combine(folder, "four.pdf"), PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, three.PageCount);
                Assert.Equal(1, four.PageCount);
                Assert.Equal(2.0, three.Pages[0].Height.Point / three.Pages[0].Width.Point, 2);
                Assert.Equal(2.0, four.Pages[0].Width.Point / four.Pages[0].Height.Point, 2);
            }
        }

        [Fact]
        public void SavingWithoutTheDeletedPageKeepsTheOthersInOrder()
        {
            var source = Path.Combine(folder, "three.pdf");
            using (var document = new PdfSharp.Pdf.PdfDocument())
            {
                foreach (var width in new[] { 100, 200, 300 })
                    document.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(width);
                document.Save(source);
            }

            // As the Edit tab saves: the pages left in the list, by their number in the file.
            var saved = Path.Combine(folder, "saved.pdf");
            using (var document = new PDFDocument())
            {
                document.DocumentInformation = new PDFDocumentInformation { Author = "test" };
                using (PDFFile file = PDFFile.FromFile(source))
                {
                    foreach (var page in new[] { new PriroRo.Pdf.Converter.ViewModel.PdfPage { OriginalPageNumber = 0 }, new PriroRo.Pdf.Converter.ViewModel.PdfPage { OriginalPageNumber = 2 } })
                    {
                        PDFImportedPage imported = file.ExtractPage(page.OriginalPageNumber, true);
                        document.Pages.Add(imported);
                    }
                    file.Close();
                }
                document.Save(saved);
            }

            using (var result = PdfReader.Open(saved, PdfDocumentOpenMode.Import))
                Assert.Equal(new[] { 100.0, 300.0 }, result.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(p => Math.Round(p.Width.Point)));
        }

        [Fact]
        public void ActivationCodeOfTheWrongFormIsRefusedAndNoLicenceIsValid()
        {
            Assert.False(ApplicationHelper.isRegistrationCode("not-a-code"));
            Assert.True(ApplicationHelper.isRegistrationCode(" X-ABCD-EFGH-IJKL-MN3 "));

            var licence = Path.Combine(new PortableSettingsProvider().GetAppSettingsPath(), ApplicationLicense.ComputerIdentificationNumber + ".licx");
            File.WriteAllBytes(licence, new byte[] { 1, 2, 3 });
            try
            {
                ApplicationLicense.ReloadLicense();
                Assert.Equal(LicenseValidity.Invalid, ApplicationLicense.IsValidLicenseAvailable());
            }
            finally
            {
                File.Delete(licence);
            }
        }
    }
}
