/*
 * Backs the personal-info tab. It fetches account values and shop data from the server and exposes
 * commands for sharing, navigation, logout and upgrade checks. OnFocusInit runs on a background
 * task when the root switches to this tab or a logout message arrives; it raises change
 * notifications on the main thread because the data properties do not notify themselves. The
 * unread-order badge counts are stored on App.CurApp. MessagingCenter messages add to them, so the
 * counts outlive this per-request instance.
 */
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using Plugin.Toasts;
using TalroVia.Models;
using TalroVia.Service.Entity;
using TalroVia.Services;
using TalroVia.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.PerRequest)]
    public class MyViewModel : StoreBaseVM<EcDto>
    {
        public override string Title => "我的信息";
        public override char Icon => '\uF2C0';
        public string TabName => "我的";
        public char TabIcon => '\uF2C0';
        public string MyName { get; set; }
        public int UserId { get; set; }
        public double MyMoneyN { get; set; }
        public long MyScoreN { get; set; }
        public double MyBonusN { get; set; }
        public bool IsNewVersion { get; set; }
        public ImageSource MyPhoto { get; set; }
        public ICommand ShareViewCmd { get; }
        public ICommand ShowEditCmd { get; }
        public ICommand ShowJoinCmd { get; }
        public ICommand ShowMyAddrsCmd { get; }
        public ICommand ShowMyPointCmd { get; }
        public ICommand GoH5Cmd { get; }
        public ICommand LogoutCmd { get; }
        public ICommand GoNewVerCmd { get; }
        public ICommand GoSettingCmd { get; }
        public ICommand EditPwdCmd { get; }
        public ICommand MyFarmsCmd { get; }
        public ICommand SellerOrderCmd { get; }

        /// <summary>
        /// True only on Android. GoNewVerCmd likewise does nothing on other platforms.
        /// </summary>
        public bool IsCheckVersion { get; set; } = Device.OS == TargetPlatform.Android;
        public bool IsNotPoster { get; set; } = true;

        public IEnumerable<Grouped<ISettingItem>> Datas { get; set; }

        /// <summary>
        /// Writes through to the app-wide counter and also notifies IsShowUnReadOrderCount, which
        /// derives from the same value. Example: the counter is 0, a push adds 2, the count becomes
        /// 2 and the badge shows.
        /// </summary>
        public int UnReadOrderCount
        {
            get { return App.CurApp.New_MyOrder_Count; }
            set
            {
                App.CurApp.New_MyOrder_Count = value;
                NotifyOfPropertyChange(() => UnReadOrderCount);
                NotifyOfPropertyChange(() => IsShowUnReadOrderCount);
            }
        }
        /// <summary>
        /// Has no setter, so it refreshes only through the UnReadOrderCount setter's notification.
        /// </summary>
        public bool IsShowUnReadOrderCount
        {
            get { return App.CurApp.New_MyOrder_Count > 0; }
        }

        public int UnReadOrderTodoCount
        {
            get { return App.CurApp.New_MyOrderTodo_Count; }
            set
            {
                App.CurApp.New_MyOrderTodo_Count = value;
                NotifyOfPropertyChange(() => UnReadOrderTodoCount);
                NotifyOfPropertyChange(() => IsShowUnReadOrderTodoCount);
            }
        }
        public bool IsShowUnReadOrderTodoCount
        {
            get { return App.CurApp.New_MyOrderTodo_Count > 0; }
        }

        /// <summary>
        /// Stays true until GetMyShop returns a shop whose Name is non-empty.
        /// </summary>
        public bool NoShop { get; set; } = true;

        public MyViewModel(SimpleContainer container, INavigationService ns)
        {
            NS = ns;
            this.container = container;
            // Fetches account values only when the cached share title or description is empty. The
            // popup then opens with whatever App.CurApp holds, even if the fetch failed or
            // returned too few entries.
            ShareViewCmd = new Command(async () =>
            {
                var imgurl = "http://h5.shop.example/images/icon_logo.jpg";
                if (string.IsNullOrEmpty(App.CurApp.ShopShareTitle) || string.IsNullOrEmpty(App.CurApp.ShopShareDesc))
                {
                    var client = new AppClient.ApiBase(App.CurApp.baseUrl, App.CurApp.Token);
                    var rlt = await client.Do<IEnumerable<string>>("api/Account/GetMyValues");
                    // An empty Item1 means success. At least 11 entries are required because
                    // indexes 0 to 10 are read by position.
                    if (string.IsNullOrEmpty(rlt.Item1) && rlt.Item2.Count() >= 11)
                    {
                        // Positional layout: 0 name, 1 money, 2 points, 3 bonus, 4 latest version
                        // code, 5 poster flag, 6 cart limit, 7 user id, 8 score rate, 9 share
                        // title, 10 share description.
                        var jlt = rlt.Item2.ToList();
                        App.CurApp.MyName = jlt[0];
                        MyName = App.CurApp.MyName;
                        MyMoneyN = double.Parse(jlt[1]);
                        MyScoreN = long.Parse(jlt[2]);
                        MyBonusN = double.Parse(jlt[3]);
                        var verno = DependencyService.Get<IDevice>().GetVersionCode();
                        var newVer = 0;
                        // Unparsable text leaves newVer at 0, so IsNewVersion becomes false.
                        // Example: installed version code 5 with server "7" gives true; server "x"
                        // gives 0 and false.
                        int.TryParse(jlt[4], out newVer);
                        IsNewVersion = verno < newVer;
                        var isPoster = false;
                        // An unparsable flag leaves isPoster false, so IsNotPoster stays true.
                        bool.TryParse(jlt[5], out isPoster);
                        IsNotPoster = !isPoster;
                        App.CurApp.CartsMaxCount = int.Parse(jlt[6]);
                        App.CurApp.UserId = int.Parse(jlt[7]);
                        UserId = App.CurApp.UserId;
                        App.CurApp.ScoreRate = double.Parse(jlt[8]);
                        App.CurApp.ShopShareTitle = jlt[9];
                        App.CurApp.ShopShareDesc = jlt[10];

                        // These are plain auto-properties, so the bindings learn of changes only
                        // through these explicit notifications, posted to the UI thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            NotifyOfPropertyChange(() => MyName);
                            NotifyOfPropertyChange(() => MyMoneyN);
                            NotifyOfPropertyChange(() => MyScoreN);
                            NotifyOfPropertyChange(() => MyBonusN);
                            NotifyOfPropertyChange(() => IsNewVersion);
                            NotifyOfPropertyChange(() => IsNotPoster);
                            NotifyOfPropertyChange(() => UserId);
                        });
                    }
                }
                PopupHelper.PopupAsync<GoodsShareViewModel>(new GoodsShareViewModel(App.CurApp.ShopShareTitle, App.CurApp.ShopShareDesc, imgurl));
            });
            ShowMyAddrsCmd = new Command(async () =>
            {
                DependencyService.Get<IDataCollect>().OnEvent("myaddress");
                await ns.NavigateToViewModelAsync<MyAddressViewModel>();
            });
            // The command parameter becomes the "InitIndex" navigation parameter. This selects
            // which MoneyCenterViewModel tab opens on activation.
            ShowMyPointCmd = new Command(async (o) =>
            {
                var p = new Dictionary<string, object>();
                p.Add("InitIndex", o);
                await ns.NavigateToViewModelAsync<MoneyCenterViewModel>(p);
            });
            GoH5Cmd = new Command((o) =>
             {
                 DependencyService.Get<IDataCollect>().OnEvent("faq");
                 var p = new Dictionary<string, object>();
                 // Id carries the page address and Name the page title that H5_CmsViewModel
                 // receives as "Model".
                 BaseDto md = new BaseDto() { Name = "常见问题", Id = "http://www.shop.example/App/Faq" };
                 p.Add("Model", md);
                 ns.NavigateToViewModelAsync<H5_CmsViewModel>(p);
             });
            LogoutCmd = new Command(async () =>
            {
                DependencyService.Get<IDataCollect>().OnEvent("Exit");
                // DisplayAlert returns true only when the confirm button is tapped.
                var rlt = await Application.Current.MainPage.DisplayAlert("提示", "您确定要退出吗？", "确定", "取消");
                if (rlt)
                {
                    // The stored access token is removed before the root view model performs the
                    // logout.
                    App.CurApp.Remove("access_token");
                    DependencyService.Get<IDataCollect>().OnProfileSignOff();

                    var root = IoC.Get<RootViewModel>();
                    root.Logout();
                }
            });
            GoNewVerCmd = new Command(() =>
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    if (IsNewVersion)
                    {
                        // Sends the upgrade request with the value 1 only when the server reported
                        // a newer version code. Otherwise a toast says the app is already current.
                        MessagingCenter.Send<App, int>(App.CurApp, "New_Version_Upgrade", 1);
                    }
                    else
                    {
                        Application.Current.MainPage.ShowToast("提示", "当前已是最新版", ToastNotificationType.Success);
                    }
                }
            });
            SellerOrderCmd = new Command(async () => await ns.NavigateToViewModelAsync<SellerOrderListViewModel>());
            MyFarmsCmd = new Command(async () => await ns.NavigateToViewModelAsync<MyLandsViewModel>());
            EditPwdCmd = new Command((o) => //用户修改密码
            {
                DependencyService.Get<IDataCollect>().OnEvent("EditPSW");
                ns.NavigateToViewModelAsync<EditPwdViewModel>();
            });
            // Each message adds its integer to the shared counter through the setter, so the badge
            // updates too.
            MessagingCenter.Subscribe<App, int>(this, "PUSH_UNREAD_ORDER_COUNT", (sender, i) =>
            {
                UnReadOrderCount += i;
            });
            MessagingCenter.Subscribe<App, int>(this, "Key_UnRead_MyOrderTodo_Count", (sender, i) =>
            {
                UnReadOrderTodoCount += i;
            });
            // Refreshes only when the root switches to the tab whose name matches this view
            // model's Title string.
            MessagingCenter.Subscribe<BaseVM, string>(this, "RootViewModel_GoIndex", (s, p) =>
            {
                if (p == "我的信息")
                {
                    OnFocusInit();
                }
            });
            MessagingCenter.Subscribe<LoginViewModel, string>(this, LoginViewModel.MESSAGE_KEY_LoginOut, (sender, data) =>
            {
                OnFocusInit();
            });
            // Built once in the constructor from App.CurApp.AllSets, with CustomCatlog and Order
            // passed as the grouping and ordering selectors.
            Datas = GroupHelper.ToGroup(App.CurApp.AllSets, s => s.CustomCatlog, s => s.Order);
            // One specific item name navigates to the lands page, as MyFarmsCmd does. Every other
            // item's text is handed to App.CurApp.ExecuteSetting.
            GoSettingCmd = new Command(async s =>
            {
                if (s.ToString().Equals("我的民宿"))
                {
                    await ns.NavigateToViewModelAsync<MyLandsViewModel>();
                }
                else
                {
                    await App.CurApp.ExecuteSetting(s.ToString());
                }

            });
        }

        /// <summary>
        /// Returns immediately. The two requests run one after the other on a pool thread, and the
        /// shop request runs even if the account-values request fails. Because callers cannot wait
        /// for completion, the properties update later through the posted notifications.
        /// </summary>
        public void OnFocusInit()
        {
            

            Task.Run(async () =>
            {
                var client = new AppClient.ApiBase(App.CurApp.baseUrl, App.CurApp.Token);
                var rlt = await client.Do<IEnumerable<string>>("api/Account/GetMyValues");
                if (string.IsNullOrEmpty(rlt.Item1) && rlt.Item2.Count() >= 11)
                {
                    var jlt = rlt.Item2.ToList();
                    App.CurApp.MyName = jlt[0];
                    MyName = App.CurApp.MyName;
                    MyMoneyN = double.Parse(jlt[1]);
                    MyScoreN = long.Parse(jlt[2]);
                    MyBonusN = double.Parse(jlt[3]);
                    var verno = DependencyService.Get<IDevice>().GetVersionCode();
                    var newVer = 0;
                    int.TryParse(jlt[4], out newVer);
                    IsNewVersion = verno < newVer;
                    var isPoster = false;
                    bool.TryParse(jlt[5], out isPoster);
                    IsNotPoster = !isPoster;
                    App.CurApp.CartsMaxCount = int.Parse(jlt[6]);
                    App.CurApp.UserId = int.Parse(jlt[7]);
                    UserId = App.CurApp.UserId;
                    App.CurApp.ScoreRate = double.Parse(jlt[8]);
                    App.CurApp.ShopShareTitle = jlt[9];
                    App.CurApp.ShopShareDesc = jlt[10];

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NotifyOfPropertyChange(() => MyName);
                        NotifyOfPropertyChange(() => MyMoneyN);
                        NotifyOfPropertyChange(() => MyScoreN);
                        NotifyOfPropertyChange(() => MyBonusN);
                        NotifyOfPropertyChange(() => IsNewVersion);
                        NotifyOfPropertyChange(() => IsNotPoster);
                        NotifyOfPropertyChange(() => UserId);
                    });
                }

                var rlt2 = await client.Do<EcDto>("api/Account/GetMyShop", true);
                if (string.IsNullOrEmpty(rlt2.Item1))
                {
                    App.CurApp.MyShop = rlt2.Item2;
                    // NoShop is decided solely by whether the returned shop has a non-empty Name.
                    if (!string.IsNullOrEmpty(App.CurApp.MyShop.Name)) NoShop = false;
                    else NoShop = true;
                    Device.BeginInvokeOnMainThread(() => NotifyOfPropertyChange(() => NoShop));
                }
            });
        }

        /// <summary>
        /// Returns the navigation stack to its root and then opens the lands page again through
        /// MyFarmsCmd.
        /// </summary>
        public void ReloadMyFarms()
        {
            NS.GoBackToRootAsync();
            MyFarmsCmd.Execute(null);
        }

        protected override void OnActivate()
        {
            // Paired with OnPageEnd under the same "MyView" key in OnDeactivate.
            DependencyService.Get<IDataCollect>().OnPageStart("MyView");
            base.OnActivate();
        }
        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("MyView");
            base.OnDeactivate(close);
        }
    }

}
