using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlvoNor.Infrastructure.Extensions;

public static class BitmapExtensions
{
    /// <summary>
    /// Copies the bitmap into a frozen WPF image through PNG, so transparency is kept and no GDI
    /// handle stays open.
    /// </summary>
    public static ImageSource ImageSourceFromBitmap(this Bitmap bitmap)
    {
        using var stream = new MemoryStream();
        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        stream.Position = 0;

        return stream.ImageSourceFromStream();
    }

    /// <summary>
    /// Decodes an image (such as PNG) into a frozen WPF image, which can be shown from any thread.
    /// </summary>
    public static ImageSource ImageSourceFromStream(this Stream stream)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        image.Freeze();

        return image;
    }
}
