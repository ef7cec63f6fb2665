using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using TalroVia.Services;
using Xamarin.Forms;
using Region = TalroVia.Models.Region;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 农家乐: the farms of a province and city chosen with two pickers; every farm when none is
    /// chosen.
    /// </summary>
    [Regist(InstanceMode.PerRequest)]
    public class FarmListViewModel : ListBase<FarmLand>
    {
        public override string Title => "农家乐";

        public IEnumerable<Region> ProvinceDatas { get; private set; }

        Region _province;
        public Region Province
        {
            get { return _province; }
            set
            {
                // The picker writes its current item back when it is shown; the same one is no new choice.
                if (value == _province) return;
                _province = value;
                NotifyOfPropertyChange(() => Province);
                NotifyOfPropertyChange(() => CityDatas);
                City = null;
            }
        }

        public IEnumerable<Region> CityDatas => Province?.Children;

        Region _city;
        /// <summary>
        /// A new city reloads the list; a new province clears the city, and so reloads too.
        /// </summary>
        public Region City
        {
            get { return _city; }
            set
            {
                if (value == _city) return;
                _city = value;
                NotifyOfPropertyChange(() => City);
                RefreshCmd.Execute(null);
            }
        }

        public ICommand ReturnCmd { get; }
        public ICommand ShowFarmDetailCmd { get; }
        public ICommand CallCmd { get; }

        public FarmListViewModel(INavigationService ns)
        {
            NS = ns;
            ReturnCmd = new Command(async () => await NS.GoBackAsync(true));
            ShowFarmDetailCmd = new Command(o => NS.For<FarmDetailViewModel>().WithParam(p => p.Model, (FarmLand)o).Navigate());
            CallCmd = new Command(o => GoUrlCmd.Execute(o));
            LoadRegions();
        }

        async void LoadRegions()
        {
            var all = await Region.GetAll();
            // Opens on the app's default region (湖南/常德, as EcHome's region picker); the choice is
            // shown before the lists arrive, so the pickers keep it instead of taking their first item.
            _province = all.FirstOrDefault(o => o.AreaName == "湖南");
            _city = _province?.Children.FirstOrDefault(o => o.AreaName == "常德");
            NotifyOfPropertyChange(() => Province);
            NotifyOfPropertyChange(() => City);
            NotifyOfPropertyChange(() => CityDatas);
            ProvinceDatas = all;
            NotifyOfPropertyChange(() => ProvinceDatas);
            RefreshCmd.Execute(null);
        }

        protected override async Task<Tuple<bool, IEnumerable<FarmLand>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
        {
            var api = new LbsApiBase(App.CurApp.baseUrl, string.IsNullOrEmpty(App.CurApp.Token) ? App.CurApp.TempToken : App.CurApp.Token) { Page = page };
            var re = await api.Do<IEnumerable<FarmLand>>($"api/land/GetFarms?page={page}&province={Province?.AreaName}&city={City?.AreaName}");
            return Tuple.Create(string.IsNullOrEmpty(re.Item1), re.Item2);
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("FarmListView");
            base.OnActivate();
            if (Datas == null || Datas.Count == 0)
                RefreshCmd.Execute(null);
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("FarmListView");
            base.OnDeactivate(close);
        }
    }
}
