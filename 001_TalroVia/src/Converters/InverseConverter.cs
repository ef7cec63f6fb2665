/*
 * Negates a bound boolean both ways, so a view can show or enable something while a flag is false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TalroVia.Converters
{
    /// <summary>
    /// bool → !bool, both ways.
    /// </summary>
    public class InverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not boolean true, including null or a non-bool, gives true.
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
