/*
 * Code-behind for a Xamarin.Forms page that only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	public partial class MoneyOutView : ContentPage
	{
		public MoneyOutView()
		{
			// Named XAML elements stay null until this call builds them.
			InitializeComponent();
		}
	}
}
