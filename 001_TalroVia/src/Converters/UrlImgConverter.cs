using System;
using System.Globalization;
using Xamarin.Forms;

namespace TalroVia.Converters
{
    /// <summary>
    /// Image address (string) → ImageSource: a web address loads from the net, anything else is a
    /// file; empty gives no image. App resource "urlImgCvt".
    /// </summary>
    public class UrlImgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var url = value as string;
            if (string.IsNullOrWhiteSpace(url))
                return null;
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                return ImageSource.FromUri(uri);
            return ImageSource.FromFile(url);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
