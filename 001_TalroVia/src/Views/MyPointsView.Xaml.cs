/*
 * Xamarin.Forms view whose layout is defined in paired XAML markup.
 */
using Xamarin.Forms;

namespace TalroVia.Views
{
	public partial class MyPointsView : ContentView
	{
		public MyPointsView()
		{
			// Builds the XAML-declared child elements.
			InitializeComponent();
		}
	}
}
