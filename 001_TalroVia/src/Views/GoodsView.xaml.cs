/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its XAML.
 */
using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class GoodsView : ContentPage
    {
        public GoodsView()
        {
            // Builds the XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
