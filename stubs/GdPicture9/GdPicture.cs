// Stand-in for the GdPicture 9 imaging SDK (not served). It keeps images by id, makes thumbnails
// and encodes them with System.Drawing, and reads a PDF's page count, sizes and encryption with the
// served PdfPig. No served package renders PDF pages or recognises text, so a rendered page is a
// blank white image of the page's size at the requested resolution, and OCR finds no text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using UglyToad.PdfPig;

namespace GdPicture9
{
    public enum DocumentFormat
    {
        DocumentFormatPNG,
        DocumentFormatJPEG,
        DocumentFormatBMP,
        DocumentFormatTIFF
    }

    public enum GdPictureStatus
    {
        OK,
        GenericError
    }

    public class GdPictureImaging
    {
        private static readonly Dictionary<int, Bitmap> images = new Dictionary<int, Bitmap>();
        private static int lastId;

        public static int Add(Bitmap image)
        {
            lock (images)
            {
                images[++lastId] = image;
                return lastId;
            }
        }

        private static Bitmap Get(int imageId)
        {
            lock (images)
                return images[imageId];
        }

        /// <summary>
        /// A copy of the image fitted into width by height, keeping its proportions.
        /// </summary>
        public int CreateThumbnail(int imageId, int width, int height)
        {
            var image = Get(imageId);
            var scale = Math.Min((double)width / image.Width, (double)height / image.Height);
            return Add(new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))));
        }

        public GdPictureStatus SaveAsByteArray(int imageId, ref byte[] data, ref int length, DocumentFormat format, int quality)
        {
            using (var stream = new MemoryStream())
            {
                Get(imageId).Save(stream, Format(format));
                data = stream.ToArray();
                length = data.Length;
            }
            return GdPictureStatus.OK;
        }

        public GdPictureStatus SaveToFile(int imageId, string filePath, DocumentFormat format)
        {
            Get(imageId).Save(filePath, Format(format));
            return GdPictureStatus.OK;
        }

        /// <summary>
        /// The text recognised in a picture: none, as no OCR engine is here.
        /// </summary>
        public string OCRTesseractDoOCR(string imageFile, string language)
        {
            return string.Empty;
        }

        public void ReleaseGdPictureImage(int imageId)
        {
            lock (images)
            {
                images[imageId].Dispose();
                images.Remove(imageId);
            }
        }

        private static ImageFormat Format(DocumentFormat format)
        {
            switch (format)
            {
                case DocumentFormat.DocumentFormatJPEG: return ImageFormat.Jpeg;
                case DocumentFormat.DocumentFormatBMP: return ImageFormat.Bmp;
                case DocumentFormat.DocumentFormatTIFF: return ImageFormat.Tiff;
                default: return ImageFormat.Png;
            }
        }
    }

    public class GdPicturePDF
    {
        private PdfDocument document;
        private int selectedPage = 1;

        public GdPictureStatus LoadFromFile(string filePath, bool loadInMemory)
        {
            document = PdfDocument.Open(filePath);
            return GdPictureStatus.OK;
        }

        public bool IsEncrypted()
        {
            return document.IsEncrypted;
        }

        public int GetPageCount()
        {
            return document.NumberOfPages;
        }

        /// <summary>
        /// Selects the page (one-based) that the next render draws.
        /// </summary>
        public GdPictureStatus SelectPage(int pageNumber)
        {
            selectedPage = pageNumber;
            return GdPictureStatus.OK;
        }

        /// <summary>
        /// The selected page as an image at dpi dots per inch: blank, as no renderer is here.
        /// </summary>
        public int RenderPageToGdPictureImage(float dpi, bool renderFormFields)
        {
            var page = document.GetPage(selectedPage);
            var image = new Bitmap(Math.Max(1, (int)(page.Width * dpi / 72)), Math.Max(1, (int)(page.Height * dpi / 72)));
            using (var graphics = Graphics.FromImage(image))
                graphics.Clear(Color.White);
            return GdPictureImaging.Add(image);
        }

        public GdPictureStatus CloseDocument()
        {
            document?.Dispose();
            return GdPictureStatus.OK;
        }
    }
}

namespace GdPicture10
{
    /// <summary>
    /// The paper sizes a WIA scanner is asked for (GdPicture 10, the client's version).
    /// </summary>
    public enum WiaPageSize
    {
        WiaPageA4,
        WiaPageUSletter,
        WiaPageA5,
        WiaPageA6,
        WiaPageUSlegal,
        WiaPageUSstatementR,
        WiaPageUScardStock,
        WiaPageAutoSize
    }
}
