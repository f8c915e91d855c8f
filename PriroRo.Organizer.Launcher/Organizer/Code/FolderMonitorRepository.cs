using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace PriroRo.Organizer.Code
{
    /// <summary>
    /// A folder whose new files are imported every ten seconds, with the labels they get and what
    /// happens to them afterwards.
    /// </summary>
    public class FolderMonitorEntity
    {
        public FolderMonitorEntity()
        {
            ID = Guid.NewGuid();
            Labels = new List<Guid>();
        }

        public Guid ID { get; set; }
        public string Name { get; set; }
        public string FolderPath { get; set; }
        public bool IncludeSubFolders { get; set; }

        /// <summary>
        /// ";"-separated lower-case extensions with their dot; empty takes every file.
        /// </summary>
        public string OnlyFilesWithExtensions { get; set; }

        public bool DeleteFilesAfterImport { get; set; }
        public string BackupFolderPath { get; set; }
        public bool PerformOcr { get; set; }
        public bool AutoDeskew { get; set; }
        public string Comment { get; set; }
        public List<Guid> Labels { get; set; }
        public DateTime LastSuccessfulRun { get; set; }
        public string LastError { get; set; }
    }

    /// <summary>
    /// The folder monitors, kept in FolderMonitors.xml in the data folder.
    /// </summary>
    public class FolderMonitorRepository
    {
        private static readonly Lazy<FolderMonitorRepository> instance = new Lazy<FolderMonitorRepository>(() => new FolderMonitorRepository());
        private readonly XmlSerializer serializer = new XmlSerializer(typeof(List<FolderMonitorEntity>));

        private FolderMonitorRepository()
        {
            Load();
        }

        public static FolderMonitorRepository Instance
        {
            get { return instance.Value; }
        }

        public List<FolderMonitorEntity> FolderMonitors { get; private set; }

        private static string FilePath
        {
            get { return Path.Combine(Properties.Settings.Default.DataPath, "FolderMonitors.xml"); }
        }

        private void Load()
        {
            if (File.Exists(FilePath))
            {
                using (var stream = File.OpenRead(FilePath))
                    FolderMonitors = (List<FolderMonitorEntity>)serializer.Deserialize(stream);
            }
            else
            {
                FolderMonitors = new List<FolderMonitorEntity>();
            }
        }

        /// <summary>
        /// Writes the monitors; with reload, reads them back, as another window may have changed
        /// the file.
        /// </summary>
        public void Save(bool reload)
        {
            lock (serializer)
            {
                using (var stream = File.Create(FilePath))
                    serializer.Serialize(stream, FolderMonitors);
                if (reload)
                    Load();
            }
        }
    }

    /// <summary>
    /// Builds PDF documents from page pictures.
    /// </summary>
    public static class PdfLibrary
    {
        /// <summary>
        /// A PDF with one page per picture; with OCR the recognised text lies invisibly on each
        /// page (the imaging stand-in recognises none).
        /// </summary>
        public static void CreatePdfDocument(string pdfFile, string[] pictures, bool performOcr)
        {
            using (var document = new PdfSharp.Pdf.PdfDocument())
            {
                foreach (var picture in pictures)
                {
                    using (var image = PdfSharp.Drawing.XImage.FromFile(picture))
                    {
                        var page = document.AddPage();
                        page.Width = PdfSharp.Drawing.XUnit.FromPoint(image.PointWidth);
                        page.Height = PdfSharp.Drawing.XUnit.FromPoint(image.PointHeight);
                        using (var graphics = PdfSharp.Drawing.XGraphics.FromPdfPage(page))
                        {
                            graphics.DrawImage(image, 0, 0, image.PointWidth, image.PointHeight);
                            var text = performOcr ? ApplicationHelper.GdPictureImagingInst.OCRTesseractDoOCR(picture, "eng") : null;
                            if (!string.IsNullOrWhiteSpace(text))
                                graphics.DrawString(text, new PdfSharp.Drawing.XFont("Arial", 10), PdfSharp.Drawing.XBrushes.Transparent,
                                    new PdfSharp.Drawing.XRect(0, 0, image.PointWidth, image.PointHeight), PdfSharp.Drawing.XStringFormats.TopLeft);
                        }
                    }
                }
                document.Save(pdfFile);
            }
        }
    }
}
