using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class SellerMyOrderListView : ContentView
    {
        /// <summary>
        /// Layout comes from the XAML file; behaviour is defined elsewhere.
        /// </summary>
        public SellerMyOrderListView()
        {
            // Must run first so XAML-declared elements exist before use.
            InitializeComponent();
        }
    }
}
