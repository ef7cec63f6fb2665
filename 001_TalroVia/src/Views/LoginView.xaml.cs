/*
 * Code-behind for a Xamarin.Forms content page whose XAML is compiled at build time.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]	
    public partial class LoginView : ContentPage
    {
        public LoginView()
        {
            // Builds the page from its XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
