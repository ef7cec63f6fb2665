/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its paired XAML.
 */
using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class MoneyCenterView : ContentPage
    {
        public MoneyCenterView()
        {
            // Builds the XAML-declared controls; without this call the page renders empty.
            InitializeComponent();
        }
    }
}
