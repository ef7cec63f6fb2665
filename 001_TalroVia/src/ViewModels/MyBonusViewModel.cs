/*
 * Loads a paged list of Point records together with a commission total, getting each page from the
 * account API with the app's base URL and token. The paging state and the refresh and load-more
 * commands come from ListBase. MyRefreshCmd and MyLoadMoreCmd wrap those commands and share
 * oldNextPage to limit repeated load-more calls. Activation and deactivation report page start and
 * end to IDataCollect.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient;
using Caliburn.Micro.Xamarin.Forms;
using Newtonsoft.Json;
using TalroVia.Service.Entity;
using Point = TalroVia.Service.Entity.Point;
using TalroVia.Services;
using TalroVia.ViewModels;
using Xamarin.Forms;
using AppClient.Types;
using XFControls.Features;

namespace TalroVia.ViewModels
{
	[Caliburn.Micro.Regist(Caliburn.Micro.InstanceMode.PreRequest)]
	public class MyBonusViewModel:ListBase<Point>
	{
		public override string Title
		{
			get{ return "分销提成"; }
		}

		public double Total{ get;set; }


		public ICommand GoOutCmd{ get; }
		public ICommand GoInCmd{ get; }
		public ICommand MyRefreshCmd { get; }
		public ICommand MyLoadMoreCmd { get; }
		/// <summary>
		/// Holds the NextPage value at the last accepted non-Android load-more. MyRefreshCmd resets
		/// it to 0, so the next load-more passes when NextPage is 1.
		/// </summary>
		private int oldNextPage;
		public MyBonusViewModel (Caliburn.Micro.SimpleContainer container, INavigationService ns)
		{
			NS = ns;
			this.container = container;
			MyRefreshCmd = new Command(o =>
				{
					oldNextPage = 0;
					RefreshCmd.Execute(null);
				});
			MyLoadMoreCmd=new Command(o =>
				{
					if(Device.OS==TargetPlatform.Android){
						if (!InLoading && IsHadMore) {					
							LoadMoreCmd.Execute(null);
						}	
						return;					
					}
					// Outside Android, the call runs only once per NextPage value. For example,
					// with oldNextPage 1 and NextPage 2 it loads and sets oldNextPage to 2. A
					// repeat while NextPage is still 2 fails because 2 is not 1.
					if (!InLoading && IsHadMore&& oldNextPage == NextPage - 1) {					
						oldNextPage = NextPage;
						LoadMoreCmd.Execute(null);
					}
				});
			GoOutCmd = new Command (() => {
				NS.For<MoneyOutViewModel>().Navigate(true);
			});
			GoInCmd = new Command (() => {

			});

		}

		protected override async Task<Tuple<bool,System.Collections.Generic.IEnumerable<Point>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
		{
			var api = new ApiBase(App.CurApp.baseUrl, App.CurApp.Token);
			// 获取提成
			var valuet= await api.Do<System.Collections.Generic.IEnumerable<string>>("api/Account/GetMyValues", true);
			// An empty Item1 means no error. At least four values are needed: the first becomes
			// MyName and the fourth is parsed as Total, where Double.Parse throws on non-numeric
			// text.
			if(string.IsNullOrEmpty(valuet.Item1)&&valuet.Item2.Count()>=4){
				var vs=valuet.Item2.ToList();
				App.CurApp.MyName=vs[0];
				Total=Double.Parse(vs[3]);
				NotifyOfPropertyChange(() => Total);
			}

			var url = string.Format("api/Account/GetMyBonus?page={0}",page);
			var dx=await api.Do<System.Collections.Generic.IEnumerable<Point>>(url, true);
			// The success flag is true when the bonus call returned an empty error string.
			return new Tuple<bool,System.Collections.Generic.IEnumerable<Point>>(string.IsNullOrEmpty(dx.Item1), dx.Item2);
		}
		protected override void OnActivate ()
		{
			DependencyService.Get<IDataCollect>().OnPageStart ("MyBonusView");
			base.OnActivate ();
		}

		protected override void OnDeactivate (bool close)
		{
			DependencyService.Get<IDataCollect>().OnPageEnd ("MyBonusView");
			base.OnDeactivate (close);
		}


	}
}
