using AsNum.XFControls;
using System.Collections;
using Xamarin.Forms;

namespace TalroVia.Converters
{
    /// <summary>
    /// Order lines in the order list: an order with one line shows it in full (Single), an order
    /// with several shows each as a picture (Muti).
    /// </summary>
    public class OrderListDetailTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Single { get; set; }
        public DataTemplate Muti { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var lines = container?.GetValue(UniformGrid.ItemsSourceProperty) as IEnumerable;
            var count = 0;
            if (lines != null)
                foreach (var line in lines)
                    if (++count > 1)
                        break;
            return count > 1 ? Muti : Single;
        }
    }
}
