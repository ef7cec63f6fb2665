using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class GoodsInfoView : ContentView
    {
        /// <summary>
        /// Partial class; the XAML-generated half supplies InitializeComponent.
        /// </summary>
        public GoodsInfoView()
        {
            // Must run first, or named elements from the markup stay null.
            InitializeComponent();
        }
    }
}
