/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAddressView : ContentPage
	{
		public MyAddressView()
		{
			InitializeComponent ();
		}
	}
}
