using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Toasts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TalroVia.Models;
using TalroVia.Service.Entity;
using TalroVia.ViewModels;
using TalroVia.Views;
using Xamarin.Forms;
using XForms.Core;

namespace TalroVia
{
    /// <summary>
    /// The application: shared session state (guest token, account values, share and pay flags,
    /// last GPS fix) and the jobs the view models hand to it (settings, resume after login, shop
    /// home, category tree, third-party login).
    /// </summary>
    public partial class App : MyFormsApp
    {
        public static App CurApp { get; private set; }

        public App(SimpleContainer container) : base(container)
        {
            CurApp = this;
            InitializeComponent();
            // MyViewModel sends this when the server knows a newer version.
            MessagingCenter.Subscribe<App, int>(this, "New_Version_Upgrade", (s, code) =>
            {
                PopupHelper.PopupAsync(IoC.Get<UpgradeViewModel>());
            });
            DisplayRootView<RootView>();
            // The shop quick entries size themselves from the screen width.
            MainPage.SizeChanged += (s, e) => DeviceInfo.Width = MainPage.Width;
        }

        /// <summary>
        /// Registers the navigation service before the root view model and its tabs are
        /// resolved, so their constructors get it.
        /// </summary>
        protected override void PrepareViewFirst(NavigationPage navigationPage)
        {
            var ns = NavSv;
        }

        /// <summary>
        /// TALROVIA_BASEURL points the app at another server; otherwise the fixed default holds.
        /// </summary>
        public override string baseUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("TALROVIA_BASEURL");
                return string.IsNullOrEmpty(url) ? base.baseUrl : url.TrimEnd('/');
            }
            set { base.baseUrl = value; }
        }

        #region 令牌
        /// <summary>
        /// Guest token, used while Token is empty.
        /// </summary>
        public string TempToken { get; set; }

        /// <summary>
        /// Token expired and the user must sign in again.
        /// </summary>
        public bool IsReLogin { get; set; }

        /// <summary>
        /// Fetches a guest token into TempToken. Without a server the old value stays.
        /// </summary>
        public async Task GetTempToken()
        {
            try
            {
                var response = await new global::App.Api.Account(baseUrl, "").GetClientToken();
                if (response.IsSuccessStatusCode)
                    TempToken = response.ReasonPhrase;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 我的数据 (api/Account/GetMyValues)
        public string MyName { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Cart row limit until the server says otherwise.
        /// </summary>
        public int CartsMaxCount { get; set; } = 99;
        /// <summary>
        /// Money per point; "100积分抵1元".
        /// </summary>
        public double ScoreRate { get; set; } = 0.01;
        public string ShopShareTitle { get; set; }
        public string ShopShareDesc { get; set; }
        public string BuyShareTitle { get; set; }
        public string BuyShareDesc { get; set; }
        public string FarmShareTitle { get; set; }
        public string FarmShareDesc { get; set; }
        public EcDto MyShop { get; set; }
        /// <summary>
        /// The server cart; null until fetched.
        /// </summary>
        public IEnumerable<EcDto> MyCarts { get; set; }
        public int New_MyOrder_Count { get; set; }
        public int New_MyOrderTodo_Count { get; set; }

        /// <summary>
        /// Loads the signed-in user's values, read by position: [0] name, [6] cart limit,
        /// [7] user id, [8] score rate, [9]/[10] shop share, [11]/[12] buy share,
        /// [15]/[16] farm share.
        /// </summary>
        public async Task InitMyData()
        {
            if (string.IsNullOrEmpty(Token))
                return;
            try
            {
                var rlt = await new ApiBase(baseUrl, Token).Do<IEnumerable<string>>("api/Account/GetMyValues");
                if (!string.IsNullOrEmpty(rlt.Item1) || rlt.Item2 == null)
                    return;
                var v = rlt.Item2.ToList();
                Func<int, string> at = i => i < v.Count ? v[i] : null;
                int n;
                double d;
                MyName = at(0);
                if (int.TryParse(at(6), NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) CartsMaxCount = n;
                if (int.TryParse(at(7), NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) UserId = n;
                if (double.TryParse(at(8), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) ScoreRate = d;
                ShopShareTitle = at(9);
                ShopShareDesc = at(10);
                BuyShareTitle = at(11);
                BuyShareDesc = at(12);
                FarmShareTitle = at(15);
                FarmShareDesc = at(16);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 设置项
        IEnumerable<ISettingItem> allSets;
        /// <summary>
        /// Every class registered for ISettingItem ([Regist(..., ForType = typeof(ISettingItem))]).
        /// </summary>
        public IEnumerable<ISettingItem> AllSets
        {
            get
            {
                if (allSets == null)
                    allSets = Container.GetAllInstances(typeof(ISettingItem)).Cast<ISettingItem>().ToList();
                return allSets;
            }
        }

        /// <summary>
        /// Runs the setting item with this title ("登录", "退出", "常见问题").
        /// </summary>
        public Task ExecuteSetting(string title)
        {
            var item = AllSets.FirstOrDefault(s => s.Title == title);
            if (item == null)
                return Task.FromResult(0);
            return item.Execute(Container, NavSv);
        }
        #endregion

        #region 登录后返回
        /// <summary>
        /// What to resume after login: 5 send, 8 receive, 9 distribute (home), 6 cart checkout,
        /// 10 farm rent, 4 after a paid rental.
        /// </summary>
        public int GotoFlag { get; set; }
        /// <summary>
        /// Where the resume starts: 1 home screen, 2 a detail screen.
        /// </summary>
        public int ReturnFlag { get; set; }

        /// <summary>
        /// Called by the login page after it has closed; resumes the job GotoFlag names, else shows the
        /// root tabs when the login page was the only page.
        /// </summary>
        public async Task LoginGoto(LoginViewModel vm)
        {
            switch (GotoFlag)
            {
                case 5:
                case 8:
                case 9:
                    IoC.Get<RootViewModel>().LoginGoto();
                    break;
                case 6:
                    MessagingCenter.Send<LoginViewModel, string>(vm, LoginViewModel.MESSAGE_KEY_LoginGoto, ReturnFlag.ToString());
                    break;
                case 10:
                    var returnFlag = ReturnFlag;
                    GotoFlag = 0;
                    ReturnFlag = 0;
                    MessagingCenter.Send<LoginViewModel, string>(vm, LoginViewModel.FARM_LoginGoto, returnFlag.ToString());
                    break;
                default:
                    // After 退出 the login page was the only page, so nothing was popped: the root tabs come back.
                    if (MainPage.Navigation.NavigationStack.Count == 1 && MainPage.Navigation.NavigationStack[0] is LoginView)
                        await ShowRootView<RootView>();
                    break;
            }
        }

        /// <summary>
        /// Signs in with a QQ/WeiXin/WeiBo open id. A bound id signs in at once; an unbound one
        /// puts the login page into bind mode, so the next password login binds it.
        /// </summary>
        public async Task ThirdPlatformLogin(string type, string openid)
        {
            var info = new BaseDto { Code = type, Id = openid };
            var rlt = await new ApiBase(baseUrl, string.IsNullOrEmpty(Token) ? TempToken : Token)
                .Do<BaseDto>("api/Account/ThirdPlatformLogin", false, info);
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!string.IsNullOrEmpty(rlt.Item1))
                {
                    UIHelper.ShowToast(MainPage, rlt.Item1, "三方登录失败提示", ToastNotificationType.Warning);
                    return;
                }
                // The live login page must get the message; a new one subscribes in its ctor.
                var login = MainPage.Navigation.NavigationStack.Select(p => p.BindingContext)
                    .OfType<LoginViewModel>().LastOrDefault() ?? IoC.Get<LoginViewModel>();
                if (rlt.Item2 != null && !string.IsNullOrEmpty(rlt.Item2.Code))
                    MessagingCenter.Send<LoginViewModel, BaseDto>(login, LoginViewModel.THIRDLOGIN_SUCCESS, rlt.Item2);
                else
                    MessagingCenter.Send<LoginViewModel, BaseDto>(login, LoginViewModel.THIRDLOGIN_BIND, info);
            });
        }
        #endregion

        #region 商城
        /// <summary>
        /// 0 mall, 1 specialty hall, 2 new retail.
        /// </summary>
        public int ShopFlag { get; set; }
        public bool ShopHomeSelected { get; set; }
        /// <summary>
        /// Which screen opened the region picker (1 = shop home).
        /// </summary>
        public int RegionFlag { get; set; }

        /// <summary>
        /// Pushes the shop shell over the root; its home button pops back.
        /// </summary>
        public Task GoEcHome(bool animated)
        {
            return NavSv.NavigateToViewModelAsync<EcRootViewModel>(null, animated);
        }

        /// <summary>
        /// Category tree: roots have no PId (their Id is the channel), "大类" below them and
        /// "小类" below those.
        /// </summary>
        public async Task<IEnumerable<GoodsCategoryTreeNode>> GetCatalogsTree(int level)
        {
            var rlt = await new ApiBase(baseUrl, string.IsNullOrEmpty(Token) ? TempToken : Token)
                .Do<IEnumerable<EcDto>>($"api/sku/GetCatalogs?level={level}");
            if (!string.IsNullOrEmpty(rlt.Item1) || rlt.Item2 == null)
                return Enumerable.Empty<GoodsCategoryTreeNode>();
            return rlt.Item2.ToList().BuildTree<EcDto, GoodsCategoryTreeNode, string>(
                c => string.IsNullOrEmpty(c.PId) ? null : c.PId, c => c.Id).ToList();
        }
        #endregion

        #region 分享
        /// <summary>
        /// Share discount in percent.
        /// </summary>
        public int ShareRate { get; set; }
        /// <summary>
        /// Platform of the share under way: 1 WeChat, 2 QQ, 3 Weibo.
        /// </summary>
        public int CurShareFlag { get; set; }
        public bool WXShareFlag { get; set; }
        public bool QQShareFlag { get; set; }
        public bool WeiBoShareFlag { get; set; }

        /// <summary>
        /// After a share succeeded: the server counts it (a first share on a platform raises the
        /// rate) and answers the rate; the order pages then refresh their totals.
        /// </summary>
        public async Task GetShareRate(bool isFirst)
        {
            var rlt = await new ApiBase(baseUrl, Token).Do<int>($"api/Account/GetShareRate?isFirst={isFirst}");
            if (string.IsNullOrEmpty(rlt.Item1))
                ShareRate = rlt.Item2;
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send<PleaseSendViewModel, string>(IoC.Get<PleaseSendViewModel>(), PleaseSendViewModel.Refresh_ShareRate, ShareRate.ToString());
            });
        }
        #endregion

        #region 支付
        /// <summary>
        /// Pending WeChat order number; "" = none.
        /// </summary>
        public string OrderId { get; set; } = "";
        /// <summary>
        /// 0 = ok/pending, otherwise failed or cancelled.
        /// </summary>
        public int wxpayCode { get; set; }
        public int alipayCode { get; set; }
        #endregion

        #region 定位
        /// <summary>
        /// The platform starts its location client on this.
        /// </summary>
        public event Action GoGps;
        /// <summary>
        /// Raised when a new fix arrives in CurLoc.
        /// </summary>
        public event Action GoGpsOk;

        BaiduJsonGetAddressFromPositionResult curLoc;
        /// <summary>
        /// The latest GPS fix, kept in the settings so the next start has one.
        /// </summary>
        public BaiduJsonGetAddressFromPositionResult CurLoc
        {
            get
            {
                if (curLoc == null)
                {
                    var saved = this.Get<string>("CurLoc");
                    if (!string.IsNullOrEmpty(saved))
                        curLoc = JsonConvert.DeserializeObject<BaiduJsonGetAddressFromPositionResult>(saved);
                }
                return curLoc;
            }
            set
            {
                curLoc = value;
                this.Set("CurLoc", JsonConvert.SerializeObject(value));
                GoGpsOk?.Invoke();
            }
        }

        public void OpenLocation()
        {
            GoGps?.Invoke();
        }

        /// <summary>
        /// Sends the signed-in user's last fix to the server.
        /// </summary>
        public async Task UploadLastLoc()
        {
            var loc = CurLoc;
            if (loc == null || loc.Location == null || string.IsNullOrEmpty(Token))
                return;
            var ac = loc.AddressComponent ?? new AddressComponent();
            await new ApiBase(baseUrl, Token).Do<string>("api/Account/UploadLoc", false,
                new LbsPostion(loc.Location.Lng, loc.Location.Lat)
                {
                    Addr = loc.Formatted_Address,
                    Province = ac.Province,
                    City = ac.City,
                    District = ac.District
                });
        }

        /// <summary>
        /// The region of the current fix, for prefilling an address.
        /// </summary>
        public ChoicedRegion InitCurPos()
        {
            var loc = CurLoc;
            var ac = loc.AddressComponent ?? new AddressComponent();
            var point = new ChoicedRegion.RegionItem
            {
                AreaName = ac.District,
                Lng = loc.Location?.Lng,
                Lat = loc.Location?.Lat
            };
            return new ChoicedRegion
            {
                ProvinceName = ac.Province,
                CityName = ac.City,
                CountyName = ac.District,
                FullName = loc.Formatted_Address,
                Region = point,
                Region2 = point
            };
        }
        #endregion
    }
}
