using System;
using System.Globalization;
using Xamarin.Forms;

namespace TalroVia.Converters
{
    /// <summary>
    /// True when the bound tab's Cart is the shopping cart, so only that tab shows the count badge.
    /// </summary>
    public class IsShoppingCartConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ShoppingCart;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
