/*
 * Sets up a page whose tab control shows each item in a ContentView, bound through
 * Caliburn.Micro's View.Model so each item's view comes from the item itself.
 */
namespace TalroVia.Views
{
    public partial class RootView : Xamarin.Forms.ContentPage
    {
        public RootView()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so it replaces any item template set in the
            // XAML.
            tab.ItemTemplate = CreateModelViewTemplate();
        }

        private void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::TalroVia.Views.RootView));
		}

        private Xamarin.Forms.DataTemplate CreateModelViewTemplate()
        {
            return new Xamarin.Forms.DataTemplate(() =>
            {
                var host = new Xamarin.Forms.ContentView();
                // The "." path binds the whole item, not one of its properties, to View.Model.
                host.SetBinding(Caliburn.Micro.Xamarin.Forms.View.ModelProperty, new Xamarin.Forms.Binding("."));
                return host;
            });
        }
	}
}
