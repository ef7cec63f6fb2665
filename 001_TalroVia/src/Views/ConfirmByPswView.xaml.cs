/*
 * Popup page that passes each new entry text to its bound view model's handler.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TalroVia.ViewModels;

namespace TalroVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfirmByPswView : PopupPage
	{
		public ConfirmByPswView ()
		{
			InitializeComponent ();
		}

		private void Entry_OnTextChanged(object sender, TextChangedEventArgs e) {
			var vm = this.BindingContext as ConfirmByPswViewModel;
			// Text changes are ignored while the binding context is unset or of another type.
			if (vm != null) {
				vm.TextChangedHandler (e.NewTextValue);
			}
		}
	}
}
