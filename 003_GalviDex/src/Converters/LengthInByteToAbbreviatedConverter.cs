/*
 * Formats a long byte count for WPF display, picking bytes, KB, MB or GB by 1024-based thresholds,
 * with one decimal above bytes; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GalviDex.Converters;

[ValueConversion(typeof(long), typeof(string))]
public class LengthInByteToAbbreviatedConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The boxed value must be a long, or the unboxing cast throws InvalidCastException;
        // widening to decimal keeps the fractional part through the divisions.
        decimal bytes = (long)value;
        if (bytes == decimal.Zero)
        {
            return "0";
        }

        // 600 bytes: 0.59 K -> 600 bytes
        if (bytes < 1024)
        {
            return $"{bytes:n0}B";
        }
        // 600000 bytes: 0.57 MB -> 585.9K
        else if (bytes < 1048576)
        {
            // Interpolation formats with the thread's current culture rather than the culture
            // argument, so digit separators follow it.
            return $"{(bytes / 1024):n1}KB";
        }
        // 600000000 bytes: 0.56 GB -> 572.2MB
        else if (bytes < 1073741824)
        {
            return $"{(bytes / 1048576):n1}MB";
        }
        // 6000000000 bytes: 5.6 GB
        else
        {
            return $"{(bytes / 1073741824):n1}GB";
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
