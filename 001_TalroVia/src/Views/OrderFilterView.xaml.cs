using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class OrderFilterView : ContentPage
    {
        public OrderFilterView()
        {
            // Loads the paired XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
