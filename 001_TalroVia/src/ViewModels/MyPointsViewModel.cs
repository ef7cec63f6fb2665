/*
 * Drives a paged list of points records, built the same way as the earnings list. GetDatas
 * refreshes the user's name and points Total from the values endpoint, then fetches a page from
 * the points endpoint. MyLoadMoreCmd guards against repeated load-more triggers outside Android.
 */
using System;
using System.Collections.Generic;
using TalroVia.Service.Entity;
using Point = TalroVia.Service.Entity.Point;
using Xamarin.Forms;
using System.Windows.Input;
using System.Linq;
using Caliburn.Micro;
using System.Threading.Tasks;
using TalroVia.ViewModels;
using TalroVia.Views;
using AppClient;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Services;

namespace TalroVia.ViewModels
{
	[Regist(InstanceMode.PerRequest)]
	public class MyPointsViewModel : ListBase<Point>
	{
		/// <summary>
		/// Page last requested by MyLoadMoreCmd outside Android; reset to 0 on refresh.
		/// </summary>
		int oldNextPage=0;
		public override string Title{
			get{
				return "我的积分";
			}
		}
		public double Total{ set; get; }
		public ICommand MyRefreshCmd{ get; }
		public ICommand MyLoadMoreCmd{ get; }
		public MyPointsViewModel(SimpleContainer container, INavigationService ns)
		{
			NS = ns;
			this.container = container;
			MyRefreshCmd = new Command (o => {
				oldNextPage=0;
				RefreshCmd.Execute(null);
			});

			MyLoadMoreCmd = new Command (o => {
				if(Device.OS==TargetPlatform.Android){
					if(!InLoading && IsHadMore){
						LoadMoreCmd.Execute(null);
					}
				}else{
					// With NextPage 3 and oldNextPage 2 a load starts and oldNextPage becomes 3,
					// so later triggers wait until NextPage reaches 4.
					if(!InLoading && IsHadMore && oldNextPage==NextPage-1){
						oldNextPage=NextPage;
						LoadMoreCmd.Execute(null);
					}
				}
			});
		}
		protected async override Task<Tuple<bool,IEnumerable<Point>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
		{
			var api = new ApiBase(App.CurApp.baseUrl,App.CurApp.Token);

			var resToday = await api.Do<IEnumerable<string>>("api/Account/GetMyValues",true);
			// This needs at least three entries, because the points total sits at index 2; it is
			// parsed as a long and stored in the double Total.
			if(string.IsNullOrEmpty(resToday.Item1) && resToday.Item2.Count()>=3){
				var valueList= resToday.Item2.ToList();
				App.CurApp.MyName=valueList[0];
				Total=long.Parse(valueList[2]);
				this.NotifyOfPropertyChange(() => Total);
			}
			var res = await api.Do<IEnumerable<Point>>(string.Format("api/Account/GetMyPoints?page={0}", page),
				true);
			// The flag is true when the points call returned no error text.
			return new Tuple<bool, IEnumerable<Point>>(string.IsNullOrEmpty(res.Item1), res.Item2);
		}

		protected override void OnActivate() {
			// Reports page start to the data collector before the base activation runs.
			DependencyService.Get<IDataCollect> ().OnPageStart ("MyPointsView");
			base.OnActivate ();
		}
		protected override void OnDeactivate(bool close) {
			DependencyService.Get<IDataCollect> ().OnPageEnd ("MyPointsView");
			base.OnDeactivate (close);
		}
	}
}
