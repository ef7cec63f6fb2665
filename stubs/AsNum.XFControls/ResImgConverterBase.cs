// Stands in for AsNum.XFControls.Converters (not served): resource-image converter base, written
// from this code's calls.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace AsNum.XFControls.Converters
{
    /// <summary>
    /// Turns an embedded resource name into an image from the assembly of the subclass in use,
    /// so a project derives from it to reach its own resources.
    /// </summary>
    public class ResImgConverterBase : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string name && name.Length > 0 ? ImageSource.FromResource(name, GetType().Assembly) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
