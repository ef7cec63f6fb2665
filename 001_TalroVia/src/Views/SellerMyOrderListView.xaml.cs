/*
 * Shows a seller's orders in a pull-to-refresh list that loads more on demand, with every row
 * built in code rather than from markup. InitializeComponent creates the shared label styles and
 * status converter, binds the list to the view model's Datas, IsBusy and commands, and installs
 * CreateOrderCell as the row factory. Each row binds its text to the item's Model and binds its
 * phone icon and buttons back to the view's own BindingContext. The goods area uses
 * OrderListDetailTemplateSelector, whose Single and Muti templates come from the ce and cf
 * builders.
 */
using AsNum.XFControls;
using AsNum.XFControls.Binders;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using View = Xamarin.Forms.View;

namespace TalroVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SellerMyOrderListView : ContentView
    {
        public SellerMyOrderListView()
        {
            // Calls the InitializeComponent defined further down, which assigns Content entirely
            // in code.
            InitializeComponent();
        }

        /// <summary>
        /// Looks a key up once, at call time: first in the Resources of this view, then in those of
        /// each VisualElement ancestor along the Parent chain, nearest first, then in
        /// Application.Current.Resources. Ancestors that are not VisualElements are climbed through
        /// without being searched, and the method returns null when no dictionary holds the key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            Element element = this;
            while (element != null)
            {
                var visual = element as VisualElement;
                if (visual != null && visual.Resources != null && visual.Resources.TryGetValue(key, out value))
                    return value;
                element = element.Parent;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }

        /// <summary>
        /// Row factory for the ListView. It runs whenever the list needs a new cell, not once per
        /// order, because with element recycling a cell's BindingContext is switched to other
        /// orders. Every binding is therefore relative to the current item through Model, or is
        /// routed to the view with source: this.
        /// </summary>
        private ViewCell CreateOrderCell()
        {
            var grid = new Grid { RowSpacing = 0 };
            for (var row = 0; row < 8; row++)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Rows 0 to 7 size to their content. Row 8 is a fixed 12-unit gap that holds no
            // children and spaces one order from the next, since the list draws no separators.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12) });

            // Header: status, order number, update time
            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(header, 0);

            var statusIcon = new Image
            {
                WidthRequest = 30,
                HeightRequest = 15,
                Aspect = Aspect.AspectFit
            };
            // If OrderStatusIcon is not found, the converter is null and Model.Tag reaches
            // Image.Source unconverted.
            statusIcon.SetBinding(Image.SourceProperty,
                new Binding("Model.Tag", converter: (IValueConverter)FindStaticResource("OrderStatusIcon")));
            header.Children.Add(statusIcon);

            var orderNo = new Label { Style = (Style)FindStaticResource("Title") };
            orderNo.SetBinding(Label.TextProperty, new Binding("Model.PId", stringFormat: "订单号{0}"));
            header.Children.Add(orderNo);

            // EndAndExpand takes the remaining header width and pushes the update time to the
            // right edge.
            var updateTime = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)FindStaticResource("Summary")
            };
            updateTime.SetBinding(Label.TextProperty, new Binding("Model.Upt"));
            header.Children.Add(updateTime);
            grid.Children.Add(header);

            var topSeparator = new BoxView { Style = (Style)FindStaticResource("hSep") };
            Grid.SetRow(topSeparator, 1);
            grid.Children.Add(topSeparator);

            // Ordered goods
            var selector = new OrderListDetailTemplateSelector
            {
                Single = new DataTemplate(CreateSingleDetailCell),
                Muti = new DataTemplate(CreateMultiDetailCell)
            };
            // Goods lines come from Model.Details, and the selector picks a template for each
            // line.
            var details = new UniformGrid
            {
                FixBy = UniformGridFixBy.Column,
                Count = 5,
                ColumnWidth = GridLength.Auto,
                ItemTemplateSelector = selector
            };
            Grid.SetRow(details, 2);
            details.SetBinding(UniformGrid.ItemsSourceProperty, new Binding("Model.Details"));
            grid.Children.Add(details);

            var bottomSeparator = new BoxView { Style = (Style)FindStaticResource("hSep") };
            Grid.SetRow(bottomSeparator, 3);
            grid.Children.Add(bottomSeparator);

            // Receiver and phone
            var receiver = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // Shares row 4 with the amount stack. Start and End alignment place the two on
            // opposite sides instead of overlapping them.
            Grid.SetRow(receiver, 4);

            var receiverName = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("Summary")
            };
            receiverName.SetBinding(Label.TextProperty, new Binding("Model.Name", stringFormat: "收货人:{0}"));
            receiver.Children.Add(receiverName);

            var phoneIcon = new FontIcon();
            phoneIcon.SetValue(FontIcon.GlyphProperty, "\uF095");
            phoneIcon.SetValue(FontIcon.ColorProperty, Color.FromHex("#53df6a"));
            phoneIcon.SetValue(FontIcon.FontSizeProperty, 24d);
            // The cell's BindingContext is the order, so the command is read from the view's
            // BindingContext through source: this. The tap parameter is the phone number as a tel:
            // URI; for example, a Tel of 5550100 becomes tel:5550100.
            phoneIcon.SetBinding(TapBinder.CmdProperty, new Binding("BindingContext.GoUrlCmd", source: this));
            phoneIcon.SetBinding(TapBinder.ParamProperty, new Binding("Model.Tel", stringFormat: "tel:{0}"));
            receiver.Children.Add(phoneIcon);

            var phone = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Blue,
                FontSize = 12,
                Style = (Style)FindStaticResource("Summary")
            };
            phone.SetBinding(Label.TextProperty, new Binding("Model.Tel", stringFormat: ":{0}"));
            receiver.Children.Add(phone);
            grid.Children.Add(receiver);

            // Count and amount paid
            var amount = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(amount, 4);

            var count = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("Summary")
            };
            count.SetBinding(Label.TextProperty, new Binding("Model.N", stringFormat: "共{0}件商品"));
            amount.Children.Add(count);

            var paidCaption = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Text = "实付款",
                Style = (Style)FindStaticResource("Summary")
            };
            amount.Children.Add(paidCaption);

            var price = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("Price")
            };
            // No numeric format is applied, so a Price of 25.5 shows as ￥25.5, with digits exactly
            // as the value prints them.
            price.SetBinding(Label.TextProperty, new Binding("Model.Price", stringFormat: "￥{0}"));
            amount.Children.Add(price);
            grid.Children.Add(amount);

            // Delivery address
            var address = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(address, 5);

            var addressText = new Label { Style = (Style)FindStaticResource("Summary") };
            // The path goes two levels deep, so Model.Loc must be non-null for an address to
            // appear.
            addressText.SetBinding(Label.TextProperty, new Binding("Model.Loc.Addr", stringFormat: "收货地:{0}"));
            address.Children.Add(addressText);
            grid.Children.Add(address);

            // Tracking number
            var tracking = new Label
            {
                FontSize = 12,
                TextColor = Color.Blue
            };
            Grid.SetRow(tracking, 6);
            tracking.SetBinding(Label.TextProperty, new Binding("Model.Sub", stringFormat: "快递单号:{0}"));
            grid.Children.Add(tracking);

            // Remarks for farm products
            var remarks = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(remarks, 7);
            // Only the left side of row 7 depends on IsFarmProduct. The action buttons in the same
            // row stay visible either way.
            remarks.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsFarmProduct"));

            var remarksText = new Label
            {
                WidthRequest = 200,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)FindStaticResource("Summary")
            };
            remarksText.SetBinding(Label.TextProperty, new Binding("Model.Desc", stringFormat: "备注:{0}"));
            remarks.Children.Add(remarksText);
            grid.Children.Add(remarks);

            // Actions
            var actions = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(actions, 7);

            // AccentColor must resolve to a Color. A missing key returns null, and unboxing null
            // to Color throws while the cell is being built.
            var sendButton = new Button
            {
                TextColor = Color.White,
                BackgroundColor = (Color)FindStaticResource("AccentColor"),
                WidthRequest = 84
            };
            // Caption and visibility come from the view's BindingContext, not the order, so every
            // row shows the same caption and the same buy-again state.
            sendButton.SetBinding(Button.TextProperty, new Binding("BindingContext.CmdTxt", source: this));
            // Caliburn.Micro message: Clicked invokes doSend on the action target and passes
            // $dataContext, which is the button's binding context, that is, this row's order.
            sendButton.SetValue(Message.AttachProperty, "[Event Clicked] = [Action doSend($dataContext)]");
            actions.Children.Add(sendButton);

            var buyAgainButton = new Button
            {
                Text = "再次购买",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#f33838"),
                WidthRequest = 84
            };
            buyAgainButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanBuyAgain", source: this));
            buyAgainButton.SetValue(Message.AttachProperty, "[Event Clicked] = [Action doBuyAgain($dataContext)]");
            actions.Children.Add(buyAgainButton);
            grid.Children.Add(actions);

            return new ViewCell { View = grid };
        }

		/// <summary>
		/// Places the shared resources on the ListView: the status converter and the Title, Price,
		/// Desc and Summary label styles. The ce cells look these up dynamically once they sit
		/// under the list. The list recycles cells, draws no separators and allows uneven row
		/// heights, since rows differ in goods and remarks. IsRefreshing is bound one way from
		/// IsBusy, so ending a pull does not write back to the view model. Pull, load-more and
		/// item-tap are forwarded to RefreshCmd, LoadMoreCmd and ShowDetailCmd.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ResourceDictionary();
			resources.Add("OrderStatusIcon", new OrderStatusIconConverter());

			var titleStyle = new Style(typeof(Label));
			titleStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15.0 });
			titleStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#333333") });
			resources.Add("Title", titleStyle);

			var priceStyle = new Style(typeof(Label));
			priceStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15.0 });
			priceStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#f33838") });
			priceStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End });
			resources.Add("Price", priceStyle);

			var descStyle = new Style(typeof(Label));
			descStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12.0 });
			descStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#999999") });
			resources.Add("Desc", descStyle);

			var summaryStyle = new Style(typeof(Label));
			summaryStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 10.0 });
			summaryStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#999999") });
			summaryStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End });
			resources.Add("Summary", summaryStyle);

			var listView = new ListView(ListViewCachingStrategy.RecycleElement);
			listView.Resources = resources;
			listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("Datas"));
			listView.SeparatorVisibility = SeparatorVisibility.None;
			listView.HasUnevenRows = true;
			listView.IsPullToRefreshEnabled = true;
			listView.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.OneWay));
			listView.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCmd"));
			listView.SetBinding(ListViewBinder.LoadMoreCmdProperty, new Binding("LoadMoreCmd"));
			listView.SetBinding(ListViewBinder.ItemTapCmdProperty, new Binding("ShowDetailCmd"));
			listView.ItemTemplate = new DataTemplate(CreateOrderCell);

			Content = listView;
		}

void __InitComponentRuntime () {
 // Loads this view's XAML at runtime through LoadFromXaml.
 Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this,typeof(global::TalroVia.Views.SellerMyOrderListView));
}

        /// <summary>
        /// Order line cells for OrderListDetailTemplateSelector: the full line when the order has
        /// one, a picture per line when it has several.
        /// </summary>
        private object CreateSingleDetailCell()
        {
            // Creates a new builder for every cell the selector's template produces, so no view
            // instance is shared between rows.
            return new cd.ce().LoadDataTemplate();
        }

        private object CreateMultiDetailCell()
        {
            return new cd.cf().LoadDataTemplate();
        }

		private sealed partial class cd
		{
			internal sealed partial class ce
			{
				/// <summary>
				/// Builds one order row: picture on the left spanning both rows, product name
				/// above, and amount, quantity and unit price side by side below. Bindings are
				/// relative to the row's item, an order line (EcDto): Unit (picture), Name, Amount, Qty and Price.
				/// </summary>
				internal object LoadDataTemplate()
				{
					Grid grid = new Grid();
					// The auto column fits the 60-unit picture and the star column gives the text
					// the remaining width. Both rows size to their content.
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
					Grid.SetRowSpan(image, 2);
					image.SetBinding(Image.SourceProperty, "Unit");
					grid.Children.Add(image);

					Label label = new Label();
					label.SetBinding(Label.TextProperty, "Name");
					Grid.SetColumn(label, 1);
					Grid.SetRow(label, 0);
					// SetDynamicResource resolves Title through the ancestors once the cell is
					// attached and follows later changes. FindStaticResource, by contrast, reads
					// its value once while the row is built.
					label.SetDynamicResource(VisualElement.StyleProperty, "Title");
					grid.Children.Add(label);

					StackLayout stackLayout = new StackLayout
					{
						Orientation = StackOrientation.Horizontal
					};
					Grid.SetColumn(stackLayout, 1);
					Grid.SetRow(stackLayout, 1);

					Label label2 = new Label();
					// For example, an Amount of 30 appears as ￥30 after the amount prefix.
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
		internal sealed class cf
		{
			internal object[] parentValues;
			internal SellerMyOrderListView root;

			public cf()
			{
			}

			/// <summary>
			/// Builds the picture-only cell: one 60-by-60 image bound to the item's Unit.
			/// AspectFill crops the picture to fill the square instead of letterboxing it.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var image = new Image
				{
					Margin = new Thickness(2),
					WidthRequest = 60.0,
					HeightRequest = 60.0,
					Aspect = Aspect.AspectFill
				};
				image.SetBinding(Image.SourceProperty, new Binding("Unit"));
				return image;
			}
		}
		}
    }
}
