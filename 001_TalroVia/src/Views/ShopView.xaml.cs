/*
 * Code-behind for a Xamarin.Forms page laid out in XAML.
 */
using TalroVia.ViewModels;
using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class ShopView : ContentPage
    {
        public ShopView()
        {
            // Builds the XAML-declared controls before anything can use them.
            InitializeComponent();
        }
    }
}
