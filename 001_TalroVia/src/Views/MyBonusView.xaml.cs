/*
 * Code-behind for a Xamarin.Forms ContentView whose layout comes from its paired XAML.
 */
using Xamarin.Forms;
using TalroVia.ViewModels;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	public partial class MyBonusView : ContentView
	{
		public MyBonusView ()
		{
			// Builds the XAML-defined layout; it must run before the view's content is used.
			InitializeComponent ();
		}
	}
}
