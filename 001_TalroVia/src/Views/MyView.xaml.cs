/*
 * A Xamarin.Forms content view whose child elements come from the XAML tied to MyView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    public partial class MyView : ContentView
    {
		public MyView()
		{
			InitializeComponent();
		}

        private void __InitComponentRuntime ()
        {
            // Loads that XAML into this instance, building its declared elements.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(MyView));
        }
	}
}
