using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using GdPicture9;
using PriroRo.Organizer.IDataAccess;
using PriroRo.Organizer.Models;

namespace PriroRo.Organizer.Code
{
    /// <summary>
    /// The client's folders under its data folder and the steps of importing a file: storage
    /// name, upload, thumbnail, name and date.
    /// </summary>
    public static class ApplicationHelper
    {
        private const int UploadChunkSize = 64 * 1024;
        private static GdPictureImaging gdPictureImaging;

        private static string DataFolder(params string[] names)
        {
            var path = Path.Combine(Properties.Settings.Default.DataPath, Path.Combine(names));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string FolderMonitorProcessingPath { get { return DataFolder("Folder Monitor", "Processing"); } }
        public static string FolderMonitorErrorPath { get { return DataFolder("Folder Monitor", "Rejected"); } }

        /// <summary>
        /// Where an imported file is put before it is uploaded; ends with a separator.
        /// </summary>
        public static string DocumentStorePath { get { return DataFolder("Document Store") + Path.DirectorySeparatorChar; } }

        public static string TwainLogPath { get { return Path.Combine(Properties.Settings.Default.DataPath ?? "", "twain.log"); } }

        public static GdPictureImaging GdPictureImagingInst
        {
            get { return gdPictureImaging ?? (gdPictureImaging = new GdPictureImaging()); }
        }

        /// <summary>
        /// The imaging stand-in needs no licence key to be registered.
        /// </summary>
        public static void InitializeGdPictureSdk()
        {
        }

        /// <summary>
        /// The client keeps no saved window position, so there is none to bring back on screen.
        /// </summary>
        public static void ValidateMainWindowPosition()
        {
        }

        public static string GenerateDocumentStorageName()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        public static string GetPriroroIdFromGuid(Guid id)
        {
            return id.ToString().Substring(24, 12).ToUpperInvariant();
        }

        public static bool FileIsPdfFormat(string fileName)
        {
            return Utilities.FileIsPdfFormat(fileName);
        }

        public static bool FileIsPictureFormat(string fileName)
        {
            return Utilities.FileIsPictureFormat(fileName);
        }

        /// <summary>
        /// The date the file was last written, which for a scan or a printed page is when it was
        /// made.
        /// </summary>
        public static DateTime GetDateToUseDuringImport(string fileName)
        {
            return File.GetLastWriteTime(fileName);
        }

        public static string GetDocumentName(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        public static void DeleteNoException(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The pages of a picture or PDF as PNG files (each page of a multi-page TIFF; a PDF's pages
        /// rendered at 300 dpi), for a new PDF that is recognised page by page. Deskewing needs the
        /// imaging SDK, which is not here, so pages are kept as they are.
        /// </summary>
        public static List<string> ExtractPages(string fileName, bool autoDeskew)
        {
            var pages = new List<string>();
            if (FileIsPictureFormat(fileName))
            {
                using (var picture = Image.FromFile(fileName))
                {
                    int count = Array.IndexOf(picture.FrameDimensionsList, FrameDimension.Page.Guid) < 0 ? 1 : picture.GetFrameCount(FrameDimension.Page);
                    for (int page = 0; page < count; page++)
                    {
                        if (page > 0)
                            picture.SelectActiveFrame(FrameDimension.Page, page);
                        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                        picture.Save(path, ImageFormat.Png);
                        pages.Add(path);
                    }
                }
                return pages;
            }
            var pdf = new GdPicturePDF();
            pdf.LoadFromFile(fileName, false);
            try
            {
                for (int page = 1; page <= pdf.GetPageCount(); page++)
                {
                    pdf.SelectPage(page);
                    int image = pdf.RenderPageToGdPictureImage(300, false);
                    var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                    GdPictureImagingInst.SaveToFile(image, path, DocumentFormat.DocumentFormatPNG);
                    GdPictureImagingInst.ReleaseGdPictureImage(image);
                    pages.Add(path);
                }
            }
            finally
            {
                pdf.CloseDocument();
            }
            return pages;
        }

        /// <summary>
        /// Sends the file in chunks under the name it is stored with, then its checksum (MD5 in
        /// Base64, as the servers check it).
        /// </summary>
        public static void UploadFileToServer(string localFile, string storageName)
        {
            try
            {
                var clientId = Guid.NewGuid().ToString();
                var buffer = new byte[UploadChunkSize];
                using (var stream = File.OpenRead(localFile))
                {
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        var chunk = new byte[read];
                        Array.Copy(buffer, chunk, read);
                        DataAccess.Files.FileUpload(new FileData { Filename = storageName, ClientId = clientId, Buffer = chunk, Length = read });
                    }
                    stream.Position = 0;
                    using (var md5 = MD5.Create())
                        DataAccess.Files.FileUploadDone(new FileUploadDone { Filename = storageName, ClientId = clientId, Checksum = Convert.ToBase64String(md5.ComputeHash(stream)) });
                }
            }
            catch (Exception e)
            {
                throw new FileUploadFailedException("Upload of " + localFile + " failed: " + e.Message, e);
            }
        }

        /// <summary>
        /// A 200 by 200 PNG thumbnail: the picture itself, a PDF's first page, or a blank page for
        /// other documents; null when the file cannot be read.
        /// </summary>
        public static byte[] GetFileThumbnail(string fileName)
        {
            try
            {
                int image;
                if (FileIsPictureFormat(fileName))
                {
                    using (var picture = Image.FromFile(fileName))
                        image = GdPictureImaging.Add(new Bitmap(picture));
                }
                else if (FileIsPdfFormat(fileName))
                {
                    var pdf = new GdPicturePDF();
                    pdf.LoadFromFile(fileName, false);
                    try
                    {
                        pdf.SelectPage(1);
                        image = pdf.RenderPageToGdPictureImage(72, false);
                    }
                    finally
                    {
                        pdf.CloseDocument();
                    }
                }
                else
                {
                    var page = new Bitmap(170, 220);
                    using (var graphics = Graphics.FromImage(page))
                        graphics.Clear(Color.White);
                    image = GdPictureImaging.Add(page);
                }
                int thumbnail = GdPictureImagingInst.CreateThumbnail(image, 200, 200);
                byte[] bytes = new byte[0];
                int length = 0;
                GdPictureImagingInst.SaveAsByteArray(thumbnail, ref bytes, ref length, DocumentFormat.DocumentFormatPNG, 80);
                GdPictureImagingInst.ReleaseGdPictureImage(thumbnail);
                GdPictureImagingInst.ReleaseGdPictureImage(image);
                return bytes;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class FileUploadFailedException : Exception
    {
        public FileUploadFailedException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public static class ApplicationLicense
    {
        public static string ProductName
        {
            get { return "priroRo Organizer"; }
        }
    }

    /// <summary>
    /// Printed documents that arrive while an office document's thumbnail is being made wait here.
    /// </summary>
    public static class OfficeDocument
    {
        public static bool ThumbnailCreationInProcess { get; set; }
        public static Queue<string> ThumbnailFileQueue { get; } = new Queue<string>();
    }

    /// <summary>
    /// What the signed-in user may do.
    /// </summary>
    public static class EvaluatePermissions
    {
        public static bool DocumentAdd
        {
            get
            {
                var permissions = DataAccess.Users.GetPermissions(DataAccess.UserName, DataAccess.Password);
                return permissions.HasValue && (permissions.Value & Permissions.Document_Add) == Permissions.Document_Add;
            }
        }
    }
}
