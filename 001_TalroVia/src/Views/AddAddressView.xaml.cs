/*
 * Xamarin.Forms page that only loads its XAML-compiled layout when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AddAddressView : ContentPage
	{
		public AddAddressView ()
		{
			InitializeComponent ();
		}
	}
}
