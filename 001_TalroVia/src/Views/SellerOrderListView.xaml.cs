/*
 * Code-behind for a Xamarin.Forms page that only loads its XAML-declared layout when constructed.
 */
using TalroVia.Resources;
using TalroVia.ViewModels;
using Caliburn.Micro.Xamarin.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AsNum.XFControls;

namespace TalroVia.Views
{
    public partial class SellerOrderListView : ContentPage
    {
        public SellerOrderListView() {
            // Builds the page's XAML controls; they don't exist until this runs.
            InitializeComponent();
        }
    }
}
