/*
 * Turns a byte array bound from data into a WPF BitmapImage for display, returning null for null,
 * non-byte-array or empty values so the image stays blank; converting back throws
 * NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.IO;
using System.Windows.Media.Imaging;

namespace PriroRo.Organizer.Server.Code
{
    public class BinaryToImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            byte[] bytes = value as byte[];
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            BitmapImage image = new BitmapImage();

            image.BeginInit();
            // The MemoryStream wrapping the bytes is handed to the image rather than disposed
            // here, because the image reads its data from it.
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
