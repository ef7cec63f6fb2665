using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class SellerMyOrderListView : ContentView
    {
		private sealed partial class cd
		{
			internal sealed partial class ce
			{
				/// <summary>
				/// Builds one order row: picture on the left spanning both rows, product name
				/// above, and amount, quantity and unit price side by side below. Bindings are
				/// relative to the row's item, so it must expose Good, Amount, Qty and Price.
				/// </summary>
				internal object LoadDataTemplate()
				{
					Grid grid = new Grid();
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
					grid.ColumnDefinitions.Add(new ColumnDefinition());
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

					Image image = new Image
					{
						Margin = new Thickness(2),
						WidthRequest = 60.0,
						HeightRequest = 60.0,
						Aspect = Aspect.AspectFill
					};
					Grid.SetColumn(image, 0);
					// Spanning both auto rows keeps the 60x60 picture beside the name and the
					// figures, so the row is at least 60 tall.
					Grid.SetRowSpan(image, 2);
					image.SetBinding(Image.SourceProperty, "Good.Avatar");
					grid.Children.Add(image);

					Label label = new Label();
					label.SetBinding(Label.TextProperty, "Good.Name");
					Grid.SetColumn(label, 1);
					Grid.SetRow(label, 0);
					// Dynamic resource lookup lets the style come from shared app resources and
					// follow changes to them.
					label.SetDynamicResource(VisualElement.StyleProperty, "Title");
					grid.Children.Add(label);

					StackLayout stackLayout = new StackLayout
					{
						Orientation = StackOrientation.Horizontal
					};
					Grid.SetColumn(stackLayout, 1);
					Grid.SetRow(stackLayout, 1);

					Label label2 = new Label();
					// The format string only applies when the bound value is shown as text; the
					// currency sign is literal, so no culture setting changes it.
					label2.SetBinding(Label.TextProperty, "Amount", stringFormat: "金额:￥{0}");
					label2.SetDynamicResource(VisualElement.StyleProperty, "Price");
					stackLayout.Children.Add(label2);

					Label label3 = new Label();
					label3.SetBinding(Label.TextProperty, "Qty", stringFormat: "数量:{0}");
					label3.SetDynamicResource(VisualElement.StyleProperty, "Summary");
					stackLayout.Children.Add(label3);

					Label label4 = new Label();
					label4.SetBinding(Label.TextProperty, "Price", stringFormat: "单价:￥{0}");
					label4.SetDynamicResource(VisualElement.StyleProperty, "Summary");
					stackLayout.Children.Add(label4);

					grid.Children.Add(stackLayout);
					return grid;
				}
			}
		}
    }
}
