/*
 * A popup page that adds nothing beyond loading its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	public partial class GoodsShareView : Rg.Plugins.Popup.Pages.PopupPage
	{
		public GoodsShareView ()
		{
			InitializeComponent ();
		}
	}
}
