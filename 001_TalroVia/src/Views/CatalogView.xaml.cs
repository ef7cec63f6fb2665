/*
 * Code-behind for a popup page whose layout is declared in XAML.
 */
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Contracts;

namespace TalroVia.Views
{
	public partial class CatalogView : PopupPage
    {
        public CatalogView()
        {
            // Builds the XAML controls; named elements are null until this runs.
            InitializeComponent();
        }
	}
}
