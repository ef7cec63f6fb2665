/*
 * Code-behind for an order-commit page. After the XAML is loaded, the constructor gives the skus
 * list an item template built in code, and entry text changes are passed on to the page's view
 * model. Each item shows a thumbnail, a name, the normal or promotional price with a quantity, an
 * optional seller line and a separator.
 */
using AsNum.XFControls;
using Caliburn.Micro;
using Rg.Plugins.Popup.Services;
using TalroVia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TalroVia.ViewModels;

namespace TalroVia.Views
{
	public partial class CommitOrderView : ContentPage
	{
		public CommitOrderView()
		{
			InitializeComponent();
			// This must come after InitializeComponent, which creates the skus field. The template
			// calls LoadDataTemplate once per rendered item, so every row gets its own view tree.
			skus.ItemTemplate = new DataTemplate(new OrderItemTemplate().LoadDataTemplate);

		}

		private void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // If the binding context is null or not a CommitOrderViewModel, the text change is
            // silently dropped.
            var viewModel = BindingContext as CommitOrderViewModel;
            if (viewModel != null)
            {
                viewModel.TextChangedHandler(e.NewTextValue);
            }
        }

		void __InitComponentRuntime() {
			// This loads the page's XAML at runtime for this type, rather than through the
			// generated InitializeComponent.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CommitOrderView));
		}

		private sealed partial class OrderItemTemplate
		{
			internal object LoadDataTemplate()
			{
				// The grid has an auto-width thumbnail column, a content column that fills the
				// rest, and three auto-height rows: name, price line and separator.
				var grid = new Grid();
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var thumbnail = new Image
				{
					WidthRequest = 50,
					HeightRequest = 50,
					Aspect = Aspect.AspectFill
				};
				Grid.SetColumn(thumbnail, 0);
				// The thumbnail spans rows 0 and 1, beside the name and the price line.
				Grid.SetRowSpan(thumbnail, 2);
				thumbnail.SetBinding(Image.SourceProperty, "Data.Thumbnail");
				grid.Children.Add(thumbnail);

				var nameLabel = new Label();
				Grid.SetColumn(nameLabel, 1);
				Grid.SetRow(nameLabel, 0);
				nameLabel.SetBinding(Label.TextProperty, "Data.Name");
				grid.Children.Add(nameLabel);

				var priceStack = new StackLayout { Orientation = StackOrientation.Horizontal };
				Grid.SetColumn(priceStack, 1);
				Grid.SetRow(priceStack, 1);

				var priceLabel = new Label { TextColor = Color.FromHex("#f33838") };
				priceLabel.SetBinding(Label.TextProperty, "Data.Price");
				// Each price label's visibility is bound to its own item flag, so the price line
				// shows either the plain price or the promotional price with a ￥ prefix. The count
				// label is bound to the item itself, not to Data.
				priceLabel.SetBinding(VisualElement.IsVisibleProperty, "Data.IsNormal");
				priceStack.Children.Add(priceLabel);

				var promotionalPriceLabel = new Label { TextColor = Color.FromHex("#f33838") };
				promotionalPriceLabel.SetBinding(Label.TextProperty, new Binding("Data.PromotionalPrice", stringFormat: "￥{0}"));
				promotionalPriceLabel.SetBinding(VisualElement.IsVisibleProperty, "Data.IsPromotion");
				priceStack.Children.Add(promotionalPriceLabel);

				var countLabel = new Label();
				countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "x{0}"));
				priceStack.Children.Add(countLabel);

				grid.Children.Add(priceStack);

				var salerLabel = new Label
				{
					TextColor = Color.Green,
					FontSize = 10,
					HorizontalOptions = LayoutOptions.End
				};
				// The seller label shares row 1 with the price line and spans both columns. End
				// alignment keeps it at the right edge, past the prices.
				Grid.SetRow(salerLabel, 1);
				Grid.SetColumnSpan(salerLabel, 2);
				salerLabel.SetBinding(Label.TextProperty, new Binding("Data.SalerName", stringFormat: "农户:{0}"));
				salerLabel.SetBinding(VisualElement.IsVisibleProperty, "Data.IsFarmProduct");
				grid.Children.Add(salerLabel);

				var separator = new BoxView();
				Grid.SetRow(separator, 2);
				Grid.SetColumnSpan(separator, 2);
				// The separator's look comes from the hSep style resource.
				separator.SetDynamicResource(VisualElement.StyleProperty, "hSep");
				grid.Children.Add(separator);

				return grid;
			}
		}
	}
}
