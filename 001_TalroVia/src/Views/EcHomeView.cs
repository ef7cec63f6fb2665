using Xamarin.Forms;
using AsNum.XFControls;
using AsNum.XFControls.Binders;
using TalroVia.ViewModels;

namespace TalroVia.Views
{
    public partial class EcHomeView : ContentView
    {
        #region 初始化
        public EcHomeView()
        {
            this.InitializeComponent();
        }
        #endregion
        #region 方法
        /// <summary>
        /// Search bar overlays the ad banner across rows 0–1; list bindings resolve against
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
            this.adsFlip.ItemTemplate = new DataTemplate(() => new Image());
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
            this.lst.ItemTemplate = new DataTemplate(() => new ViewCell());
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
    }
}
