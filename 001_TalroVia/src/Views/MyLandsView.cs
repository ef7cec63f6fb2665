/*
 * A Xamarin.Forms page whose constructor only builds its XAML-declared content.
 */
using Xamarin.Forms;

namespace TalroVia.Views
{
	public partial class MyLandsView : ContentPage
	{
		public MyLandsView ()
		{
			InitializeComponent ();
		}
	}
}
