/*
 * Code-behind for a Xamarin.Forms content view that only loads its XAML.
 */
using AsNum.XFControls;
using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class OrderCenterView : ContentView
    {
        public OrderCenterView()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
