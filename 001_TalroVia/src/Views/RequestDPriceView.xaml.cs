/*
 * Popup page code-behind whose constructor just loads its build-time-compiled XAML layout.
 */
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RequestDPriceView : Rg.Plugins.Popup.Pages.PopupPage
	{
		public RequestDPriceView()
		{
			// Named XAML elements stay null until this runs.
			InitializeComponent();
		}
	}
}
