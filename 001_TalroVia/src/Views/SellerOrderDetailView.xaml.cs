/*
 * Xamarin.Forms page whose content comes entirely from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	public partial class SellerOrderDetailView : ContentPage
	{
		public SellerOrderDetailView ()
		{
      // Loads the XAML layout; named controls exist only afterwards.
      InitializeComponent();
		}
	}
}
