using Xamarin.Forms;

namespace TalroVia.Views
{
	public partial class SellerMyOrderListView : ContentView
	{
		private sealed partial class cd
		{
		internal sealed class cf
		{
			internal object[] parentValues;
			internal SellerMyOrderListView root;

			public cf()
			{
			}

			internal object LoadDataTemplate()
			{
				var image = new Image
				{
					Margin = new Thickness(2),
					WidthRequest = 60.0,
					HeightRequest = 60.0,
					Aspect = Aspect.AspectFill
				};
				// The path resolves against each row's BindingContext, so every image shows its
				// own order's unit picture.
				image.SetBinding(Image.SourceProperty, new Binding("Unit"));
				return image;
			}
		}
		}
	}
}
