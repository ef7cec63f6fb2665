/*
 * Code-behind for a Xamarin.Forms page whose content is defined entirely in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FarmDetailView : ContentPage
    {
        public FarmDetailView()
        {
            // Builds the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
