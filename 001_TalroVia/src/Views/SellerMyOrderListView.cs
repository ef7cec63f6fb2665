using AsNum.XFControls.Binders;
using TalroVia.Converters;
using Xamarin.Forms;

namespace TalroVia.Views
{
	public partial class SellerMyOrderListView : ContentView
	{
		/// <summary>
		/// Builds the order list in code; row styles are list-scoped resources, bound to Datas,
		/// IsBusy and the commands.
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
			listView.ItemTemplate = new DataTemplate(LoadDataTemplate);

			Content = listView;
		}
	}
}
