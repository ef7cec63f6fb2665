/*
 * Builds a Xamarin.Forms page whose layout InitializeComponent loads at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	public partial class ShoppingCartPopupView : ContentPage
	{
		public ShoppingCartPopupView ()
		{
			InitializeComponent ();
		}
	}
}
