/*
 * Page code-behind that passes each entry text change to its search suggestion view model.
 */
using Xamarin.Forms;
namespace TalroVia.Views
{
    public partial class SearchSuggestView : ContentPage
    {
        public SearchSuggestView()
        {
            InitializeComponent();

        }

        void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // If the binding context is not that view model, the text change is dropped.
            var vm = this.BindingContext as ViewModels.SearchSuggestViewModel;
            if (vm != null)
                vm.TextChangedHandler(e.NewTextValue);
        }
    }

}
