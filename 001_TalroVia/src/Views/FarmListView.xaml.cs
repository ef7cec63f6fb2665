/*
 * Code-behind for a Xamarin.Forms page; its layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FarmListView : ContentPage {
		
		public FarmListView ()
		{
			InitializeComponent ();
		}
	}
}
