/*
 * A popup page whose constructor builds its layout from accompanying markup.
 */
#pragma warning disable 105
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using AsNum.XFControls;
using AsNum.XFControls.Binders;
#pragma warning restore 105

namespace TalroVia.Views
{
	public partial class ServicesView : PopupPage {
		public ServicesView()
		{
			// Named markup elements stay null until this call creates them.
			this.InitializeComponent();
		}
	}
}
