/*
 * Content view built entirely from its paired XAML markup.
 */
using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class ShoppingCart : ContentView
    {
        public ShoppingCart()
        {
            #region xaml

            // Creates the XAML-declared child elements.
            InitializeComponent();

            #endregion
        }
    }
}
