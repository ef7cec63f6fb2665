/*
 * Turns an order status into an embedded image for Xamarin.Forms bindings, one way only: the
 * status's integer value picks the resource name, and ConvertBack always throws.
 */
using System;
using Xamarin.Forms;
using TalroVia.Seller.Entity;

namespace TalroVia.Converters
{
    /// <summary>
    /// Maps an order status to an embedded icon named by its number, so Paymented loads
    /// "TalroVia.Imgs.OrderStatus.1.png".
    /// </summary>
    public class OrderStatusIconConverter :IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws on null or non-EcOrderStatus input; only the resource lookup below
            // is guarded.
            var furValue = (EcOrderStatus)value;
            // A combined value such as All (39) asks for "TalroVia.Imgs.OrderStatus.39.png".
            var furPath = string.Format("TalroVia.Imgs.OrderStatus.{0}.png", (int)furValue);
            try
            {
                return ImageSource.FromResource(furPath, typeof(OrderStatusIconConverter));
            }
            catch (Exception)
            {
            }
            // Reached only when FromResource throws, so the binding gets null instead of an image.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
