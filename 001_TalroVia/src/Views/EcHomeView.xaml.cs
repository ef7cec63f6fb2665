/*
 * Builds the home page in code: an auto-playing ad carousel with a search bar over its top, a
 * header, a pull-to-refresh list of goods shown two per row, and a busy indicator. The constructor
 * creates the controls first and then registers "root" and "lst" in a new name scope. Ad taps
 * reach the page context's GotoAdsCmd. Goods taps and add-to-cart reach commands on the list's
 * context, which is the page context's GoodsVM.
 */
using Xamarin.Forms;
using AsNum.XFControls;
using AsNum.XFControls.Binders;
using TalroVia.ViewModels;

namespace TalroVia.Views
{
    public partial class EcHomeView : ContentView
    {
        private AsNum.XFControls.Flip adsFlip;
        private ListView lst;

        #region 初始化
        public EcHomeView()
        {
            this.InitializeComponent();
            // Built in code, so the names the templates and GoodsListViewModel look up are
            // registered here.
            Xamarin.Forms.Internals.INameScope names = new Xamarin.Forms.Internals.NameScope();
            // The scope is set only after InitializeComponent has assigned lst, because
            // registering "lst" earlier would store null.
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, names);
            names.RegisterName("root", this);
            names.RegisterName("lst", this.lst);
        }
        #endregion
        #region 方法
        /// <summary>
        /// The ads span rows 0 and 1, and the search bar sits in row 0 over them. The header is in
        /// row 2 and the list fills the star-sized last row. The indicator covers rows 0–1 and
        /// follows IsBusy on the page context, while the list's refresh spinner follows IsBusy on
        /// GoodsVM.
        /// </summary>
        private void InitializeComponent()
        {
            var grid = new Grid { RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());

            this.adsFlip = new Flip();
            Grid.SetRowSpan(this.adsFlip, 2);
            this.adsFlip.SetBinding(VisualElement.HeightRequestProperty, "AdsHeight");
            this.adsFlip.SetValue(Flip.AutoPlayProperty, true);
            this.adsFlip.SetValue(Flip.IntervalProperty, 5000);
            this.adsFlip.SetBinding(Flip.ItemsSourceProperty, "Ads");
            this.adsFlip.ItemTemplate = CreateAdsTemplate();
            grid.Children.Add(this.adsFlip);

            var searchBar = new EcHomeSearchBar();
            Grid.SetRow(searchBar, 0);
            searchBar.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
            grid.Children.Add(searchBar);

            var header = new EcHomeHeader();
            Grid.SetRow(header, 2);
            header.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: this));
            grid.Children.Add(header);

            this.lst = new ListView(ListViewCachingStrategy.RecycleElement);
            Grid.SetRow(this.lst, 3);
            this.lst.SetBinding(BindableObject.BindingContextProperty, "GoodsVM");
            this.lst.SetBinding(ListView.ItemsSourceProperty, "Datas");
            this.lst.SeparatorVisibility = SeparatorVisibility.None;
            this.lst.SeparatorColor = Color.Transparent;
            this.lst.HasUnevenRows = true;
            this.lst.IsPullToRefreshEnabled = true;
            this.lst.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            this.lst.SetBinding(ListView.RefreshCommandProperty, "MyRefreshCmd");
            this.lst.SetBinding(ListViewBinder.LoadMoreCmdProperty, "MyLoadMoreCmd");
            this.lst.ItemTemplate = new DataTemplate(CreateGoodsRow);
            grid.Children.Add(this.lst);

            var indicator = new ActivityIndicator
            {
                HeightRequest = 100,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRowSpan(indicator, 2);
            Grid.SetColumnSpan(indicator, 1);
            indicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            grid.Children.Add(indicator);

            this.Content = grid;
        }
        #endregion

        void __InitComponentRuntime()
        {
            // Loads this type's XAML and then takes both fields from the names in that markup.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(EcHomeView));
            adsFlip = this.FindByName<AsNum.XFControls.Flip>("adsFlip");
            lst = this.FindByName<ListView>("lst");
        }

        private DataTemplate CreateAdsTemplate()
        {
            return new DataTemplate(() =>
            {
                var img = new Image { Aspect = Aspect.Fill };
                // If the converter key is not found, the converter is null and Desc is bound
                // unconverted.
                img.SetBinding(Image.SourceProperty, new Binding("Desc", converter: FindConverter("urlImgCvt")));
                // "root" is looked up when each ad item is realized, not when the template is
                // built, so the constructor's registration is already in place. Its context's
                // GotoAdsCmd receives the ad item itself.
                img.SetBinding(TapBinder.CmdProperty, new Binding("BindingContext.GotoAdsCmd", source: this.FindByName<object>("root")));
                img.SetBinding(TapBinder.ParamProperty, new Binding("."));
                return img;
            });
        }

        /// <summary>
        /// One list row holds two goods (EcDtoItems.Item1 and Item2); the right half stays empty
        /// when the row has no second item.
        /// </summary>
        private ViewCell CreateGoodsRow()
        {
            var grid = new Grid { ColumnSpacing = 2, Padding = new Thickness(2) };
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.Children.Add(CreateGoodsCell("Item1"), 0, 0);
            var right = CreateGoodsCell("Item2");
            // HasItem2 is read from the row item, not from Item2.
            right.SetBinding(VisualElement.IsVisibleProperty, "HasItem2");
            grid.Children.Add(right, 1, 0);
            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Picture, name, price and an add-to-cart button for the goods at path; a tap on the cell
        /// opens the goods page. Commands come from the list's context (GoodsListViewModel).
        /// </summary>
        private View CreateGoodsCell(string path)
        {
            var cell = new StackLayout { Spacing = 2, BackgroundColor = Color.White };
            var img = new Image { Aspect = Aspect.AspectFill, HeightRequest = 160 };
            img.SetBinding(Image.SourceProperty, path + ".Thumbnail");
            cell.Children.Add(img);
            var name = new Label { FontSize = 14, LineBreakMode = LineBreakMode.TailTruncation };
            name.SetBinding(Label.TextProperty, path + ".Name");
            cell.Children.Add(name);
            var price = new Label { TextColor = Color.FromHex("#f33838") };
            // A Price of 12.5 shows as "￥12.5"; the IsNormal and IsPromotion flags choose which
            // price label is visible.
            price.SetBinding(Label.TextProperty, new Binding(path + ".Price", stringFormat: "￥{0}"));
            price.SetBinding(VisualElement.IsVisibleProperty, path + ".IsNormal");
            var promotion = new Label { TextColor = Color.FromHex("#f33838") };
            promotion.SetBinding(Label.TextProperty, new Binding(path + ".PromotionalPrice", stringFormat: "￥{0}"));
            promotion.SetBinding(VisualElement.IsVisibleProperty, path + ".IsPromotion");
            var add = new Button { Text = "加入购物车", FontSize = 12, HorizontalOptions = LayoutOptions.EndAndExpand };
            // Binding to lst means the command comes from the list's context rather than the row
            // item, and the parameter is the goods object at path.
            add.SetBinding(Button.CommandProperty, new Binding("BindingContext.AddToCartCmd", source: this.lst));
            add.SetBinding(Button.CommandParameterProperty, path);
            cell.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { price, promotion, add } });
            cell.SetBinding(TapBinder.CmdProperty, new Binding("BindingContext.ShowDetailCmd", source: this.lst));
            cell.SetBinding(TapBinder.ParamProperty, path);
            return cell;
        }

        /// <summary>
        /// The view's own resources are searched before the application's. Returns null when the
        /// key is missing or the value is not an IValueConverter.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
