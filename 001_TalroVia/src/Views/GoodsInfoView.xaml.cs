/*
 * Builds a scrollable goods detail view entirely in code: an auto-playing image carousel with a
 * badge, a name/price/shipping grid, a description, a detail image list, and optional delivery,
 * after-sales and household sections. Each section is shown or hidden by a bound boolean. Bindings
 * resolve against the BindingContext, mostly through its Model property. Static factories supply
 * the item templates.
 */
using AsNum.XFControls;
using AsNum.XFControls.Binders;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    public partial class GoodsInfoView : ContentView
    {
        /// <summary>
        /// The layout is built in code by InitializeComponent below.
        /// </summary>
        public GoodsInfoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The normal and promotion prices share row 1, column 0, so IsNormal and IsPromotion
        /// decide which one shows. The strike-through on the original price is a 2-unit-high
        /// BoxView centred over its label.
        /// </summary>
        private void InitializeComponent()
        {
            var stackLayoutBase = new StackLayout { Spacing = 0 };

            // Image carousel with the poverty-alleviation badge
            var undeliveryLayout = new Grid { Margin = new Thickness(0) };
            var flip = new Flip { HeightRequest = 360 };
            Grid.SetRow(flip, 0);
            Grid.SetColumnSpan(flip, 2);
            flip.SetBinding(Flip.ItemsSourceProperty, "Imgs");
            flip.SetValue(Flip.AutoPlayProperty, true);
            flip.SetValue(Flip.IntervalProperty, 3500);
            flip.ItemTemplate = CreateGoodsImageTemplate();
            undeliveryLayout.Children.Add(flip);

            var border = new Border
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.FromHex("#f33838"),
                WidthRequest = 28
            };
            Grid.SetRow(border, 0);
            Grid.SetColumn(border, 1);
            border.SetBinding(VisualElement.IsVisibleProperty, "Model.IsPoor");
            border.SetValue(Border.CornerRadiusProperty, new CornerRadiusConverter().ConvertFromInvariantString("10"));
            border.Content = new Label
            {
                Text = "扶贫",
                TextColor = Color.White,
                Margin = new Thickness(5, 0),
                FontSize = 18
            };
            undeliveryLayout.Children.Add(border);
            stackLayoutBase.Children.Add(undeliveryLayout);

            // Name, prices and shipping information
            var infoLayout = new StackLayout { BackgroundColor = Color.White };
            var priceLayout = new Grid { Margin = new Thickness(10, 5) };
            priceLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            priceLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            priceLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            priceLayout.ColumnDefinitions.Add(new ColumnDefinition());
            priceLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var nameLabel = new Label { FontSize = 18 };
            Grid.SetRow(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "Model.Name");
            priceLayout.Children.Add(nameLabel);

            var shareBtn = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(1),
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(shareBtn, 0);
            Grid.SetColumn(shareBtn, 1);
            shareBtn.SetBinding(TapBinder.CmdProperty, "ShareViewCmd");
            shareBtn.Children.Add(new Image
            {
                Source = ImageSource.FromFile("icon_share"),
                HeightRequest = 24,
                WidthRequest = 24
            });
            shareBtn.Children.Add(new Label { Text = "分享", FontSize = 14 });
            priceLayout.Children.Add(shareBtn);

            var normalPriceLabel = new Label
            {
                TextColor = Color.FromHex("#f33838"),
                FontSize = 30,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(normalPriceLabel, 1);
            Grid.SetColumn(normalPriceLabel, 0);
            normalPriceLabel.SetBinding(Label.TextProperty, new Binding("Model.Price", stringFormat: "￥{0}"));
            normalPriceLabel.SetBinding(VisualElement.IsVisibleProperty, "Model.IsNormal");
            priceLayout.Children.Add(normalPriceLabel);

            var GroupPriceLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(1),
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(GroupPriceLayout, 1);
            Grid.SetColumn(GroupPriceLayout, 0);
            GroupPriceLayout.SetBinding(VisualElement.IsVisibleProperty, "Model.IsPromotion");

            var promotionalPriceLabel = new Label
            {
                TextColor = Color.FromHex("#f33838"),
                FontSize = 30
            };
            promotionalPriceLabel.SetBinding(Label.TextProperty, new Binding("Model.PromotionalPrice", stringFormat: "￥{0}"));
            GroupPriceLayout.Children.Add(promotionalPriceLabel);

            var originalPriceLayout = new Grid();
            var originalPriceLabel = new Label
            {
                TextColor = Color.Gray,
                FontSize = 20
            };
            Grid.SetRow(originalPriceLabel, 0);
            originalPriceLabel.SetBinding(Label.TextProperty, new Binding("Model.Price", stringFormat: "￥{0}"));
            originalPriceLayout.Children.Add(originalPriceLabel);

            var strikeLine = new BoxView
            {
                HeightRequest = 2,
                Color = Color.FromHex("#f33838"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(strikeLine, 0);
            originalPriceLayout.Children.Add(strikeLine);
            GroupPriceLayout.Children.Add(originalPriceLayout);
            priceLayout.Children.Add(GroupPriceLayout);

            var salesLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(1),
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(salesLayout, 1);
            Grid.SetColumn(salesLayout, 1);

            var salesLabel = new Label { FontSize = 10 };
            salesLabel.SetBinding(Label.TextProperty, new Binding("Model.N", stringFormat: "销量:{0}"));
            salesLayout.Children.Add(salesLabel);

            var freightLabel = new Label { FontSize = 10 };
            freightLabel.SetBinding(Label.TextProperty, new Binding("Model.Price0", stringFormat: "运费:￥{0}"));
            salesLayout.Children.Add(freightLabel);
            priceLayout.Children.Add(salesLayout);

            var addrLabel = new Label
            {
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(addrLabel, 2);
            Grid.SetColumnSpan(addrLabel, 2);
            addrLabel.SetBinding(Label.TextProperty, new Binding("Model.Addr", stringFormat: "{0}"));
            priceLayout.Children.Add(addrLabel);

            var salerLabel = new Label
            {
                TextColor = Color.Green,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(salerLabel, 2);
            Grid.SetColumnSpan(salerLabel, 2);
            salerLabel.SetBinding(Label.TextProperty, new Binding("Model.SalerName", stringFormat: "农户:{0}"));
            salerLabel.SetBinding(VisualElement.IsVisibleProperty, "Model.IsFarmProduct");
            priceLayout.Children.Add(salerLabel);

            var freePostLabel = new Label
            {
                FontSize = 10,
                TextColor = Color.FromHex("#f33838"),
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(freePostLabel, 2);
            Grid.SetColumnSpan(freePostLabel, 2);
            freePostLabel.SetBinding(VisualElement.IsVisibleProperty, "IsFreePost");
            freePostLabel.SetBinding(Label.TextProperty, "FreePostDesc");
            priceLayout.Children.Add(freePostLabel);

            infoLayout.Children.Add(priceLayout);
            stackLayoutBase.Children.Add(infoLayout);

            // Goods description
            var GoodsDescLayout = new Grid { Margin = new Thickness(0) };
            var goodsDescTitle = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10)
            };
            Grid.SetRow(goodsDescTitle, 0);
            Grid.SetColumnSpan(goodsDescTitle, 2);
            goodsDescTitle.Children.Add(new BoxView
            {
                WidthRequest = 5,
                HeightRequest = 10,
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"]
            });
            goodsDescTitle.Children.Add(new Label { Text = "商品说明" });

            var groupStopDateLabel = new Label();
            groupStopDateLabel.SetBinding(VisualElement.IsVisibleProperty, "Model.IsGroupSales");
            groupStopDateLabel.SetBinding(Label.TextProperty, "ShowGroupStopDate");
            goodsDescTitle.Children.Add(groupStopDateLabel);
            GoodsDescLayout.Children.Add(goodsDescTitle);

            var qtyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 12, 0)
            };
            Grid.SetRow(qtyLabel, 0);
            Grid.SetColumn(qtyLabel, 1);
            qtyLabel.SetBinding(Label.TextProperty, "QtyDesc");
            GoodsDescLayout.Children.Add(qtyLabel);
            stackLayoutBase.Children.Add(GoodsDescLayout);

            var htmlText = new Label { Margin = new Thickness(15, 8, 15, 7) };
            htmlText.SetBinding(Label.TextProperty, "Model.Desc");
            stackLayoutBase.Children.Add(htmlText);

            // Detail images
            var detailHeightObserver = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.FromHex("#cccccc"),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false
            };
            detailHeightObserver.SetBinding(VisualElement.HeightRequestProperty, "DetailHeight");
            detailHeightObserver.SetBinding(ListView.ItemsSourceProperty, "DetailImgs");
            detailHeightObserver.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            detailHeightObserver.ItemTemplate = CreateSizedImageCellTemplate();
            stackLayoutBase.Children.Add(detailHeightObserver);

            // Delivery notes
            var SendServiceLayout = new Grid { Margin = new Thickness(0) };
            SendServiceLayout.SetBinding(VisualElement.IsVisibleProperty, "HasSendService");
            var sendServiceLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10)
            };
            Grid.SetRow(sendServiceLayout, 0);
            Grid.SetColumnSpan(sendServiceLayout, 2);
            sendServiceLayout.Children.Add(new BoxView
            {
                WidthRequest = 5,
                HeightRequest = 10,
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"]
            });
            sendServiceLayout.Children.Add(new Label { Text = "关于发货" });
            SendServiceLayout.Children.Add(sendServiceLayout);
            stackLayoutBase.Children.Add(SendServiceLayout);

            var sendService = new Label { Margin = new Thickness(15, 8, 15, 7) };
            sendService.SetBinding(VisualElement.IsVisibleProperty, "HasSendService");
            sendService.SetBinding(Label.TextProperty, "Model.SendService");
            stackLayoutBase.Children.Add(sendService);

            // After-sales notes
            var AservicesLayout = new Grid { Margin = new Thickness(0) };
            AservicesLayout.SetBinding(VisualElement.IsVisibleProperty, "HasHelpDesk");
            var aServicesLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10)
            };
            Grid.SetRow(aServicesLayout, 0);
            Grid.SetColumnSpan(aServicesLayout, 2);
            aServicesLayout.Children.Add(new BoxView
            {
                WidthRequest = 5,
                HeightRequest = 10,
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"]
            });
            aServicesLayout.Children.Add(new Label { Text = "关于售后" });
            AservicesLayout.Children.Add(aServicesLayout);
            stackLayoutBase.Children.Add(AservicesLayout);

            var aServicesDesc = new Label { Margin = new Thickness(15, 8, 15, 7) };
            aServicesDesc.SetBinding(VisualElement.IsVisibleProperty, "HasHelpDesk");
            aServicesDesc.SetBinding(Label.TextProperty, "Model.HelpDesk");
            stackLayoutBase.Children.Add(aServicesDesc);

            // Poor household introduction
            var gridLayout = new Grid { Margin = new Thickness(0) };
            gridLayout.SetBinding(VisualElement.IsVisibleProperty, "Model.IsPoor");
            var s4 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10)
            };
            Grid.SetRow(s4, 0);
            Grid.SetColumnSpan(s4, 2);
            s4.Children.Add(new BoxView
            {
                WidthRequest = 5,
                HeightRequest = 10,
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"]
            });
            s4.Children.Add(new Label { Text = "贫困户介绍" });
            gridLayout.Children.Add(s4);
            stackLayoutBase.Children.Add(gridLayout);

            var grid = new Grid { Margin = new Thickness(0) };
            grid.SetBinding(VisualElement.IsVisibleProperty, "Model.IsPoor");
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(360) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var avatorFlip = new Flip();
            Grid.SetRow(avatorFlip, 0);
            Grid.SetColumn(avatorFlip, 0);
            avatorFlip.SetBinding(Flip.ItemsSourceProperty, "PoorFamilyImgs");
            avatorFlip.SetValue(Flip.AutoPlayProperty, true);
            avatorFlip.SetValue(Flip.IntervalProperty, 3500);
            avatorFlip.ItemTemplate = CreateGoodsPreviewTemplate();
            grid.Children.Add(avatorFlip);

            var shadeButton = new Button { BackgroundColor = Color.Transparent };
            Grid.SetRow(shadeButton, 0);
            Grid.SetColumn(shadeButton, 0);
            shadeButton.SetBinding(VisualElement.IsVisibleProperty, "CanShade");
            grid.Children.Add(shadeButton);
            stackLayoutBase.Children.Add(grid);

            var poorFamilyDesc = new Label { Margin = new Thickness(15, 8, 15, 7) };
            poorFamilyDesc.SetBinding(VisualElement.IsVisibleProperty, "Model.IsPoor");
            poorFamilyDesc.SetBinding(Label.TextProperty, "Model.PoorFamilyDesc");
            stackLayoutBase.Children.Add(poorFamilyDesc);

            var scrollViewBase = new ScrollView { Content = stackLayoutBase };
            Content = scrollViewBase;
        }

        void __InitComponentRuntime() {
            this.LoadFromXaml(typeof(GoodsInfoView));
        }

        /// <summary>
        /// Each carousel item's Key is used as the image source. AspectFill crops the image to fill
        /// the 360-unit carousel height.
        /// </summary>
        static DataTemplate CreateGoodsImageTemplate() {
            return new DataTemplate(() => {
                var img = new CachedImage() {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true
                };
                img.SetBinding(CachedImage.SourceProperty, "Key");
                return img;
            });
        }

        /// <summary>
        /// Each item gives Value as the source and Key.Longitude and Key.Latitude as width and
        /// height. HasUnevenRows lets every row take its image's height.
        /// </summary>
        static DataTemplate CreateSizedImageCellTemplate() {
            return new DataTemplate(() => {
                var img = new Image();
                img.SetBinding(Image.SourceProperty, "Value");
                img.SetBinding(VisualElement.WidthRequestProperty, "Key.Longitude");
                img.SetBinding(VisualElement.HeightRequestProperty, "Key.Latitude");
                return new ViewCell() {
                    View = img
                };
            });
        }

        static DataTemplate CreateGoodsPreviewTemplate() {
            return new DataTemplate(() => {
                var img = new CachedImage() {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true
                };
                img.SetBinding(CachedImage.SourceProperty, "Key");
                return img;
            });
        }
    }
}
