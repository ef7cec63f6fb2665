/*
 * Code-behind for a Xamarin.Forms page; its constructor only builds the XAML-declared layout.
 */
using Xamarin.Forms;

namespace TalroVia.Views
{
	public partial class MyOrderDetailView : ContentPage
	{
		public MyOrderDetailView()
		{
			InitializeComponent();
		}
	}
}
