/*
 * Builds an embeddable Xamarin.Forms view whose layout InitializeComponent loads at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	public partial class ShoppingCartView : ContentView
	{
		public ShoppingCartView ()
		{
			InitializeComponent ();
		}
	}
}
