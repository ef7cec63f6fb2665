/*
 * Tab page listing the user's land orders from one fixed query. The list reloads on every
 * activation, and page start and end are reported to data collection.
 */
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using Xamarin.Forms;
using TalroVia.Resources;
using Caliburn.Micro;
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using TalroVia.Lbs.Views;
using TalroVia.Services;
using TalroVia.Utils;
using AppClient;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Prototype)]
    public class MyLandsViewModel : ListBase<FarmLand>
    {
        public override string Title => "我的民宿";
        public string TabName => "民宿";
        public char TabIcon => '\uF03A';
        public static string RELOAD = "Reload";

        public ICommand CallCmd { get; }
        public MyLandsViewModel(SimpleContainer container, INavigationService ns)
        {
            this.container = container;
            NS = ns;
            CallCmd = new Command((object o) =>
            {
                GoUrlCmd.Execute(o);
            });
        }
        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("MyLandsView");
            base.OnActivate();
            RefreshCmd.Execute(null);
        }
        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("MyLandsView");
            base.OnDeactivate(close);
        }
        protected async override Task<Tuple<bool, System.Collections.Generic.IEnumerable<FarmLand>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
        {
            // Only Token is used, with no TempToken fallback, so this list expects a signed-in
            // user.
            var bi = new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token);
            bi.Page = page;
            // The page goes through bi.Page; the query string itself carries only the fixed status
            // and role filters.
            var re = await bi.Do<System.Collections.Generic.IEnumerable<FarmLand>>($"api/LandOrder/GetMyList?status=6&Role=1");
            return Tuple.Create(string.IsNullOrEmpty(re.Item1), re.Item2);
        }
    }
}
