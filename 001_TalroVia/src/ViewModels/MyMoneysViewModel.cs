/*
 * Drives a paged list of earnings records. GetDatas first reads the user's name and Total from the
 * values endpoint, then fetches the requested page of Point records. Refresh and load-more
 * commands wrap the base list commands, and the page's start and end are reported to the data
 * collector.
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
	public class MyMoneysViewModel : ListBase<Point>
	{
		/// <summary>
		/// Last page for which MyLoadMoreCmd started a load outside Android; MyRefreshCmd resets it
		/// to 0.
		/// </summary>
		int oldNextPage=0;
		public override string Title{
			get{
				return "我的收益";
			}
		}
		public double Total{ set; get; }
		public ICommand GoOutCmd{ get; }
		public ICommand GoInCmd{ get; }
		public ICommand MyRefreshCmd{ get; }
		public ICommand MyLoadMoreCmd{ get; }

		public MyMoneysViewModel(SimpleContainer container, INavigationService ns)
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
					// The load runs only when oldNextPage trails NextPage by one. If NextPage is 1
					// after a refresh, 0 == 0 passes and oldNextPage becomes 1, so a repeated
					// trigger before NextPage reaches 2 fails.
					if(!InLoading && IsHadMore && oldNextPage==NextPage-1){
						oldNextPage=NextPage;
						LoadMoreCmd.Execute(null);
					}
				}
			});

			GoOutCmd = new Command (() => {
				NS.For<MoneyOutViewModel>().Navigate(true);
			});

			GoInCmd = new Command (() => {
			});
		}

		/// <summary>
		/// resUrl, baseUrl and token are ignored; the client uses the app's stored URL and token.
		/// </summary>
		protected async override Task<Tuple<bool,IEnumerable<Point>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
		{
			var api = new ApiBase(App.CurApp.baseUrl,App.CurApp.Token);

			var resTodayMoney = await api.Do<IEnumerable<string>>("api/Account/GetMyValues",true);
			// The values are used only with no error text and at least two entries: index 0 is the
			// name, index 1 the Total.
			if(string.IsNullOrEmpty(resTodayMoney.Item1) && resTodayMoney.Item2.Count()>=2){
				var valueList= resTodayMoney.Item2.ToList();
				App.CurApp.MyName=valueList[0];
				Total=double.Parse(valueList[1]);
				this.NotifyOfPropertyChange(() => Total);
			}
			var res = await api.Do<IEnumerable<Point>>(string.Format("api/Account/GetMyMoneys?page={0}", page),
				true);
			return new Tuple<bool, IEnumerable<Point>>(string.IsNullOrEmpty(res.Item1), res.Item2);
		}

		protected override void OnActivate() {
			// The start is reported before base activation; OnDeactivate reports the matching end.
			DependencyService.Get<IDataCollect> ().OnPageStart ("MyMoneysView");
			base.OnActivate ();
		}
		protected override void OnDeactivate(bool close) {
			DependencyService.Get<IDataCollect> ().OnPageEnd ("MyMoneysView");
			base.OnDeactivate (close);
		}
	}
}
