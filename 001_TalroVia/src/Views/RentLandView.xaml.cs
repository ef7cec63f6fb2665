/*
 * Code-behind for a Xamarin.Forms page whose constructor builds its XAML-declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	public partial class RentLandView : ContentPage
	{
		public RentLandView()
		{
			// Creates the XAML-declared controls, so it must run before any of them are used.
			InitializeComponent();
		}
	}
}
