using Xamarin.Forms;
using TalroVia.ViewModels;

namespace TalroVia.Views
{
	public partial class CommitOrderView : ContentPage
	{
		public CommitOrderView()
		{
			InitializeComponent();

		}

		/// <summary>
		/// Hands each new entry text to the view model so the order logic sees every edit.
		/// </summary>
		private void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // BindingContext may be unset or another type; the handler is then skipped and the
            // text change is ignored.
            var viewModel = BindingContext as CommitOrderViewModel;
            if (viewModel != null)
            {
                viewModel.TextChangedHandler(e.NewTextValue);
            }
        }
	}
}
