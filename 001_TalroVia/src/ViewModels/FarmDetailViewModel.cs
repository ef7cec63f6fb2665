/*
 * Shows one farm's land plots. The farm is Model, whose Name is sent as the group id, and plots
 * load five to a page. Two switches, DayFlag and MonthFlag, filter the plots by type; at least one
 * always stays on, and each accepted change reloads the list. Renting needs a login: RentLandCmd
 * stores the tapped plot, and LoginGoto sends it to RentLandViewModel either at once or, for a
 * guest, when LoginViewModel's message arrives after login.
 */
using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using FFImageLoading;
using FFImageLoading.Forms;
using TalroVia.Lbs.Views;
using TalroVia.Models;
using TalroVia.Resources;
using TalroVia.Service.Entity;
using TalroVia.Services;
using TalroVia.Utils;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Prototype)]
    public class FarmDetailViewModel : ListBase<FarmLand>
    {
        public override string Title => "农庄详情";

        /// <summary>
        /// Turning this off is accepted only while MonthFlag is on. Otherwise the field stays true,
        /// and the notification makes the bound switch read true back and flip on again.
        /// </summary>
        public bool DayFlag
        {
            get => _dayFlag;
            set
            {
                if (!value)
                {
                    if (MonthFlag)
                    {
                        _dayFlag = value;
                        RefreshCmd.Execute(null);
                        return;
                    }
                    NotifyOfPropertyChange(() => DayFlag);
                    return;
                }
                _dayFlag = value;
                RefreshCmd.Execute(null);
            }
        }
        private bool _dayFlag = true;
        /// <summary>
        /// Mirrors DayFlag: it can be turned off only while DayFlag is on, so the two are never
        /// both off.
        /// </summary>
        public bool MonthFlag
        {
            get => _monthFlag;
            set
            {
                if (!value)
                {
                    if (DayFlag)
                    {
                        _monthFlag = value;
                        RefreshCmd.Execute(null);
                        return;
                    }
                    NotifyOfPropertyChange(() => MonthFlag);
                    return;
                }
                _monthFlag = value;
                RefreshCmd.Execute(null);
            }
        }
        private bool _monthFlag = true;

        public int TopPading => Device.OS == TargetPlatform.Android ? 0 : 16;

        public ICommand ReturnCmd { get; }
        public ICommand RentLandCmd { get; }
        public ICommand CallCmd { get; }
        public ICommand BuyCmd { get; }

        public FarmDetailViewModel(SimpleContainer _container, INavigationService ns)
        {
            container = _container;
            NS = ns;
            ReturnCmd = new Command(async (object s) =>
            {
                await IoC.Get<INavigationService>().GoBackAsync(true);
            });
            // The plot is stored before the login check because LoginGoto reads SelectedItem,
            // either now or after the login round trip.
            RentLandCmd = new Command((object o) =>
            {
                SelectedItem = (FarmLand)o;
                if (string.IsNullOrEmpty(App.CurApp.Token))
                {
                    // Both flags are set before the login setting opens; LoginGoto puts them back
                    // to 0.
                    App.CurApp.ReturnFlag = 2;
                    App.CurApp.GotoFlag = 10;
                    App.CurApp.ExecuteSetting("登录");
                }
                else
                {
                    LoginGoto();
                }
            });
            CallCmd = new Command((object o) =>
            {
                GoUrlCmd.Execute(o);
            });
            // Returns to the root page first, then sets the shop flags and opens the shop home.
            BuyCmd = new Command(async (object o) =>
            {
                await NS.GoBackToRootAsync(true);
                App.CurApp.ShopFlag = 1;
                App.CurApp.ShopHomeSelected = false;
                await App.CurApp.GoEcHome(false);
            });

            // This is how a guest's rent request resumes: a successful login posts this message,
            // which runs LoginGoto with the plot stored earlier.
            MessagingCenter.Subscribe<LoginViewModel, string>(this, LoginViewModel.FARM_LoginGoto, (s, p) =>
            {
                LoginGoto();
            });
        }
        private FarmLand SelectedItem;
        public void LoginGoto()
        {
            App.CurApp.GotoFlag = 0;
            App.CurApp.ReturnFlag = 0;

            // The plot object is changed in place. Its Id moves into Desc and Id is emptied before
            // the plot goes to RentLandViewModel together with the farm.
            SelectedItem.Desc = SelectedItem.Id;
            SelectedItem.Id = "";
            App.CurApp.WXShareFlag = false;
            App.CurApp.QQShareFlag = false;
            App.CurApp.WeiBoShareFlag = false;
            App.CurApp.ShareRate = 0;
            // The request is started without being awaited, so navigation does not wait for it.
            new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>("api/Account/ClearShareRate");

            NS.For<RentLandViewModel>()
                .WithParam(p => p.Farm, this.Model)
                .WithParam(p => p.Model, SelectedItem)
                .Navigate();
            // Cleared after navigation, so each rent needs a new tap to choose its plot.
            SelectedItem = null;
        }
        /// <summary>
        /// Reloads on every activation, including the return from the rent page.
        /// </summary>
        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("FarmLandsView");
            base.OnActivate();
            RefreshCmd.Execute(null);
        }
        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("FarmLandsView");
            // A closed detail page no longer answers the login message; else it would take the next
            // guest booking of another farm (and fail on its cleared SelectedItem).
            if (close)
                MessagingCenter.Unsubscribe<LoginViewModel, string>(this, LoginViewModel.FARM_LoginGoto);
            base.OnDeactivate(close);
        }
        /// <summary>
        /// A guest without Token uses TempToken, so the list also loads before login.
        /// </summary>
        protected override async Task<Tuple<bool, System.Collections.Generic.IEnumerable<FarmLand>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
        {
            PageSize = 5;
            var bi = new LbsApiBase(App.CurApp.baseUrl, string.IsNullOrEmpty(App.CurApp.Token) ? App.CurApp.TempToken : App.CurApp.Token);
            bi.Page = page;

            // The type sent is -1 when both switches are on, 0 for day only and 1 for month only.
            // Both off cannot occur, so the else branch means month only.
            var flag = -1;
            if (DayFlag && MonthFlag)
            {
                flag = -1;
            }
            else if (DayFlag && !MonthFlag)
            {
                flag = 0;
            }
            else
            {
                flag = 1;
            }


            var re = await bi.Do<System.Collections.Generic.IEnumerable<FarmLand>>($"api/land/GetList?page={page}&groupId={this.Model.Name}&type={flag}");
            // The call counts as a success when the first item of the reply is null or empty.
            return Tuple.Create(string.IsNullOrEmpty(re.Item1), re.Item2);
        }
    }
}
