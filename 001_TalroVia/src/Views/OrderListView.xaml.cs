/*
 * Code-behind for a Xamarin.Forms content view whose layout is declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	public partial class OrderListView : ContentView
	{
		public OrderListView()
		{
			// Loads the XAML layout; its named elements are unset until this runs.
			InitializeComponent();
		}
	}

}
