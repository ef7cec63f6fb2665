/*
 * Builds in code the item template for the order list inside this view. After the XAML is loaded,
 * the constructor gives the ListView named "lst" a DataTemplate that calls CreateOrderCell to
 * build each cell. A cell is a Frame around a Grid of rows whose controls bind to paths under
 * "Model" on the list item. CreateLabel and CreatePhoneRow build the repeated bound labels and
 * tappable phone rows. Commands are bound with source: this, so they come from the view's
 * BindingContext, while the displayed values come from the item.
 */
using AsNum.XFControls;
using AsNum.XFControls.Binders;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    public partial class MyOrdersView : ContentView
    {
        public MyOrdersView()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because FindByName can only find "lst" once the
            // XAML has been loaded. The template is given the factory method rather than a
            // finished cell, so each cell it creates gets its own set of controls.
            this.FindByName<ListView>("lst").ItemTemplate = new DataTemplate(CreateOrderCell);
        }

		private ViewCell CreateOrderCell()
		{
			var grid = new Grid();
			// Eleven auto-height rows, so each row takes the height of its tallest child.
			for (var i = 0; i < 11; i++)
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// The first column takes the remaining width. The second is sized to its content,
			// which here is the phone rows and the paid amount.
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			// Order number, distance and time
			var header = new StackLayout { Orientation = StackOrientation.Horizontal };
			Grid.SetRow(header, 0);
			Grid.SetColumnSpan(header, 2);
			// With OrderNO 1024, the label reads "订单:1024".
			var orderNo = CreateLabel("Model.OrderNO", "订单:{0}");
			orderNo.FontSize = 15;
			orderNo.TextColor = Color.FromHex("#333333");
			header.Children.Add(orderNo);
			var distance = CreateLabel("Model.To.Distance");
			distance.HorizontalOptions = LayoutOptions.Center;
			distance.TextColor = Color.FromHex("#f33838");
			header.Children.Add(distance);
			var upTime = CreateLabel("Model.UpT");
			upTime.HorizontalOptions = LayoutOptions.EndAndExpand;
			upTime.FontSize = 10;
			upTime.TextColor = Color.FromHex("#999999");
			header.Children.Add(upTime);
			grid.Children.Add(header);

			// Goods and quantity
			var goods = new StackLayout { Orientation = StackOrientation.Horizontal };
			Grid.SetRow(goods, 1);
			Grid.SetColumnSpan(goods, 2);
			goods.Children.Add(CreateLabel("Model.ExpressDesc"));
			var qty = new Label
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				TextColor = Color.FromHex("#f33838"),
				FontSize = 16
			};
			// A Qty of 3 is shown as "3件".
			qty.SetBinding(Label.TextProperty, new Binding("Model.Qty", stringFormat: "{0}件"));
			goods.Children.Add(qty);
			grid.Children.Add(goods);

			// Sender
			var sender = CreateLabel("Model.Sender", "发货人:{0}");
			Grid.SetRow(sender, 2);
			Grid.SetColumn(sender, 0);
			grid.Children.Add(sender);

			// Delivery type and door fee
			var delivery = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(delivery, 2);
			Grid.SetColumnSpan(delivery, 2);
			var deliveryType = new Label { TextColor = Color.Green };
			deliveryType.SetBinding(Label.TextProperty, new Binding("Model.DeliveryType"));
			delivery.Children.Add(deliveryType);
			var doorFee = new Label { FontSize = 12 };
			// A DoorFee of 5 is shown as "(5元/单)".
			doorFee.SetBinding(Label.TextProperty, new Binding("Model.DoorFee", stringFormat: "({0}元/单)"));
			doorFee.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.DoorFee"));
			delivery.Children.Add(doorFee);
			grid.Children.Add(delivery);

			// Sender phone
			var fromTel = CreatePhoneRow("Model.FromTel");
			Grid.SetRow(fromTel, 2);
			Grid.SetColumn(fromTel, 1);
			grid.Children.Add(fromTel);

			// Pickup address
			var fromAddr = CreateLabel("Model.FromAddr", "地址:{0}");
			Grid.SetRow(fromAddr, 3);
			Grid.SetColumn(fromAddr, 0);
			Grid.SetColumnSpan(fromAddr, 2);
			grid.Children.Add(fromAddr);

			// Courier
			var consignee = CreateLabel("Model.Consignee", "接单员:{0}");
			Grid.SetRow(consignee, 4);
			Grid.SetColumn(consignee, 0);
			// The courier name and its phone row are both bound to HasCourier, so they are shown
			// or hidden together.
			consignee.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.HasCourier"));
			grid.Children.Add(consignee);

			var toTel = CreatePhoneRow("Model.ToTel");
			Grid.SetRow(toTel, 4);
			Grid.SetColumn(toTel, 1);
			toTel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.HasCourier"));
			grid.Children.Add(toTel);

			// Service point
			var sb3Name = CreateLabel("Model.Sb3Name", "服务点:{0}");
			Grid.SetRow(sb3Name, 5);
			Grid.SetColumn(sb3Name, 0);
			// The service point name and its phone row share HasSb3 in the same way.
			sb3Name.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.HasSb3"));
			grid.Children.Add(sb3Name);

			var sb3Tel = CreatePhoneRow("Model.Sb3Tel");
			Grid.SetRow(sb3Tel, 5);
			Grid.SetColumn(sb3Tel, 1);
			sb3Tel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.HasSb3"));
			grid.Children.Add(sb3Tel);

			// Surcharge and points
			var extras = new StackLayout { Orientation = StackOrientation.Horizontal };
			Grid.SetRow(extras, 6);
			Grid.SetColumn(extras, 0);
			var addPrice = new Label { TextColor = Color.Blue };
			// An AddPrice of 2 gives "加价:￥2".
			addPrice.SetBinding(Label.TextProperty, new Binding("Model.AddPrice", stringFormat: "加价:￥{0}"));
			extras.Children.Add(addPrice);
			var score = new Label { TextColor = Color.Green };
			score.SetBinding(Label.TextProperty, new Binding("Model.Score", stringFormat: "使用:{0}积分"));
			extras.Children.Add(score);
			grid.Children.Add(extras);

			// Extra weight and remote-area surcharge
			var weights = new StackLayout { Orientation = StackOrientation.Horizontal };
			Grid.SetRow(weights, 7);
			Grid.SetColumn(weights, 0);
			var weight = new Label { TextColor = Color.Blue };
			weight.SetBinding(Label.TextProperty, new Binding("Model.Weight", stringFormat: "续重:{0}公斤"));
			weights.Children.Add(weight);
			var farAddPrice = new Label { TextColor = Color.Blue };
			farAddPrice.SetBinding(Label.TextProperty, new Binding("Model.FarAddPrice", stringFormat: "偏远加价:￥{0}"));
			weights.Children.Add(farAddPrice);
			grid.Children.Add(weights);

			// Amount paid
			var price = new Label
			{
				TextColor = Color.FromHex("#f33838"),
				FontSize = 18
			};
			// Spans rows 6 and 7 of the second column, so it sits beside both the extras row and
			// the weights row, which use column 0.
			Grid.SetRow(price, 6);
			Grid.SetRowSpan(price, 2);
			Grid.SetColumn(price, 1);
			price.SetBinding(Label.TextProperty, new Binding("Model.Price2", stringFormat: "实付￥{0}"));
			grid.Children.Add(price);

			// Tracking number
			var trackingNo = new Label
			{
				TextColor = Color.Blue,
				FontSize = 12
			};
			Grid.SetRow(trackingNo, 8);
			Grid.SetColumn(trackingNo, 0);
			Grid.SetColumnSpan(trackingNo, 2);
			trackingNo.SetBinding(Label.TextProperty, new Binding("Model.GoodsName", stringFormat: "快递单号:{0}"));
			grid.Children.Add(trackingNo);

			// Remark and price difference payment
			var footer = new StackLayout { Orientation = StackOrientation.Horizontal };
			Grid.SetRow(footer, 9);
			Grid.SetColumn(footer, 0);
			Grid.SetColumnSpan(footer, 2);
			var remark = CreateLabel("Model.Remark", "备注:{0}");
			// The remark is visible only while IsFree is true.
			remark.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsFree"));
			remark.HorizontalOptions = LayoutOptions.Start;
			footer.Children.Add(remark);
			var payButton = new Button();
			payButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.GetT.Minute"));
			payButton.HorizontalOptions = LayoutOptions.EndAndExpand;
			payButton.Text = "补差价";
			payButton.TextColor = Color.White;
			payButton.WidthRequest = 72;
			// SetDynamicResource looks up "AccentColor" in the resources and updates the colour if
			// that resource is replaced later.
			payButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "AccentColor");
			// With source: this, the path is resolved against this view's BindingContext rather
			// than the cell's item. The "." parameter below then passes the list item itself to
			// PayDPriceCmd.
			payButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.PayDPriceCmd", source: this));
			payButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
			footer.Children.Add(payButton);
			grid.Children.Add(footer);

			var content = new StackLayout();
			content.Children.Add(grid);

			var frame = new Frame
			{
				Margin = new Thickness(0),
				Padding = new Thickness(5),
				Content = content
			};

			// The Frame's 5-unit padding separates the grid from the cell edges.
			return new ViewCell { View = frame };
		}

		/// <summary>
		/// When format is null, the bound value is shown without formatting.
		/// </summary>
		private static Label CreateLabel(string path, string format = null)
		{
			var label = new Label();
			label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
			return label;
		}

		/// <summary>
		/// This is an instance method because the tap binding uses this view as its source for
		/// GoUrlCmd. The same telPath feeds both the tap parameter and the visible label.
		/// </summary>
		private StackLayout CreatePhoneRow(string telPath)
		{
			var row = new StackLayout { Orientation = StackOrientation.Horizontal };

			var icon = new FontIcon();
			icon.HorizontalOptions = LayoutOptions.EndAndExpand;
			icon.SetValue(FontIcon.GlyphProperty, "\uF095");
			icon.SetValue(FontIcon.ColorProperty, Color.FromHex("#53df6a"));
			icon.SetValue(FontIcon.FontSizeProperty, 20d);
			icon.SetBinding(TapBinder.CmdProperty, new Binding("BindingContext.GoUrlCmd", source: this));
			// Tapping the icon passes GoUrlCmd a "tel:" string built from the bound value. For
			// example, FromTel 12345 gives "tel:12345".
			icon.SetBinding(TapBinder.ParamProperty, new Binding(telPath, stringFormat: "tel:{0}"));
			row.Children.Add(icon);

			// The text label shows the number after a colon, so 12345 appears as ":12345".
			row.Children.Add(CreateLabel(telPath, ":{0}"));
			return row;
		}
    }
}
