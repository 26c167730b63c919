/*
 * Turns a GDI+ bitmap into a WPF image by saving it as PNG into memory and decoding that stream
 * into a frozen BitmapImage.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiviVan.Utils
{
    internal static class ImageUtils
    {
        internal static ImageSource ConvertBitmap(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image stays usable after
                // the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
