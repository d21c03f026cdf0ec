/*
 * Converts a System.Drawing icon to a WPF ImageSource from its native handle, using the whole
 * image and default size options; a null icon yields null.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalviDex.Extensions;

internal static class IconExtensions
{
    public static ImageSource? ToImageSource(this Icon? icon)
    {
        if (icon == null)
        {
            return null;
        }

        return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
    }
}
