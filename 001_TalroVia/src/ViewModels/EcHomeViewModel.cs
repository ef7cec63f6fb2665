/*
 * Drives the store home tab as a singleton: at construction it loads the ad list synchronously
 * from the server, creates the goods list view model whose Model.Item1 filter object every later
 * action edits, and subscribes to messages for region choice, ad bar height and quick-entry width.
 * The quick-entry command and the region handler change PId, Checked, Type, Sub or Unit on that
 * shared filter and then run the goods list's refresh command. SetIcons rebuilds the quick entries
 * from App.CurApp.ShopFlag on each selection, and OnSelected, only while ShopHomeSelected is
 * false, picks a default PId and either refreshes or first-loads the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Caliburn.Micro;
using TalroVia.Service.Entity;
using Caliburn.Micro.Xamarin.Forms;
using System.Linq;
using TalroVia.Models;
using TalroVia.Utils;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Plugin.Toasts;
using TalroVia.Services;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Singleton)]
    public class EcHomeViewModel : StoreBaseVM<EcDto>
    {
        public string TabName => "首页";

        public char TabIcon => (char)0xf015;

        public override char Icon => (char)0xf015;

        public override string Title => "首页";

        protected override bool ShowNavigationBar => false;

        private string _CurRegName;
        public List<BaseDto> Ads { get; set; }
        public string CurRegName {
            get => _CurRegName;
            set {
                // Assigning the same name again does nothing, so no change notification and no
                // write to the goods filter happen.
                if(_CurRegName!=value)
                {
                    _CurRegName = value;
                    NotifyOfPropertyChange(() => CurRegName);
                    // Mirrors the region name into the filter's Unit; GoodsVM must already exist,
                    // which is why the constructor assigns CurRegName only after building it.
                    GoodsVM.Model.Item1.Unit = value;
                }
            }
        }
        public ChoiceRegionViewModel RegionVM { get; }
        public ICommand ShowChoiceRegionCmd { get; }
        /// <summary>
        /// Last region received from the picker, passed back to preset it the next time the picker
        /// opens.
        /// </summary>
        private ChoicedRegion curRegion { get; set; }
        /// <summary>
        /// Quick entry last used to filter the goods list; only the fallback branch of PidSearchCmd
        /// sets it.
        /// </summary>
        public QuickEntry curQuick = null;
        public List<QuickEntry> QuickEntries { get; private set; }
        public int QuickWidth
        {
            get
            {
                if (DeviceInfo.Width > 0)
                {
                    // Fits five tiles in the width minus 20, truncated by the cast: a width of 420
                    // gives (420 - 20) / 5 = 80; 65 is used while the width is not known.
                    return (int)((DeviceInfo.Width - 20) / 5);
                }
                else
                {
                    return 65;
                }
            }
        }
        public bool ShowAds { get; set; } = true;
        public int AdsHeight
        {
            get
            {
                // Computed from ShowAds and never notified by itself, so the RefreshAds handler
                // raises its change.
                return ShowAds? 180 : 40;
            }
        }
        public ICommand GotoAdsCmd { get; }
        public ICommand ShowCatlogCmd { get; }
        public ICommand SearchCmd { get; }
        public ICommand PidSearchCmd { get; }
        private CatalogViewModel GoodsCatVM { get; set; }
        public GoodsListViewModel GoodsVM { get; }

        public EcHomeViewModel()
        {
            {
                var api = new AppClient.ApiBase(App.CurApp.baseUrl, "");
                // Blocks the constructor until the ad request returns; only when the first item of
                // the result is null or empty are the ads taken from the second, otherwise Ads
                // stays unset.
                var res = AsyncHelper.RunSync(() => api.Do<IEnumerable<BaseDto>>("api/Account/GetAdsInfo"));
                if (string.IsNullOrEmpty(res.Item1))
                {
                    Ads = res.Item2.ToList();
                    NotifyOfPropertyChange(() => Ads);
                }
                GoodsVM = new GoodsListViewModel();
                // Every later filter change in this class writes into this one EcDto, which starts
                // with Tag 1.
                GoodsVM.Model.Item1 = new EcDto();
                GoodsVM.Model.Item1.Tag = 1;

                RegionVM = IoC.Get<ChoiceRegionViewModel>();
                ShowChoiceRegionCmd = new Command(o =>
                {
                    IsBusy = true;
                    // RegionFlag 1 marks this view model as the one that opened the picker; the
                    // message handler below ignores selections while the flag holds another value.
                    App.CurApp.RegionFlag = 1;
                    // Before any region has been received the picker is preset with a fixed
                    // province, city and county; afterwards the last chosen region is used.
                    RegionVM.Update(curRegion == null ? new ChoicedRegion()
                    {
                        ProvinceName = "湖南",
                        CityName = "常德",
                        CountyName = "汉寿县"
                    } : curRegion);
                    PopupHelper.PopupAsync(RegionVM, () =>
                    {
                        IsBusy = false;
                    });
                    IsBusy = false;
                });
                // Unsubscribing first keeps a single handler for this key even if the constructor
                // runs again.
                MessagingCenter.Unsubscribe<ChoiceRegionViewModel, ChoicedRegion>(this, ChoiceRegionViewModel.AllRegSel_MESSAGE_KEY);
                MessagingCenter.Subscribe<ChoiceRegionViewModel, ChoicedRegion>(this,
                    ChoiceRegionViewModel.AllRegSel_MESSAGE_KEY,
                    (s, p) =>
                    {
                        if (App.CurApp.RegionFlag == 1)
                        {
                            // Bound properties change here, so the work is moved to the main
                            // thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                IsBusy = true;
                                try
                                {
                                    // The region is always stored, but the goods list reloads only
                                    // when the area name differs, so re-picking the current area
                                    // sends no request.
                                    var IS_CHANGE = CurRegName != p.Region.AreaName;
                                    curRegion = p;
                                    if (IS_CHANGE)
                                    {
                                        CurRegName = p.Region.AreaName;
                                        this.GoodsVM.MyRefreshCmd.Execute(null);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Errors become an error toast instead of escaping the
                                    // handler, and IsBusy is reset after either path.
                                    UIHelper.ShowToast(ex.GetAllMsg(), "出错啦:)", ToastNotificationType.Error);
                                }
                                IsBusy = false;
                            });

                        }
                    });
                GotoAdsCmd = new Command(async o =>
                {
                    var bd = (BaseDto)o;
                    // Only ads with Code "1" navigate: the Id is fetched as a sku and, when the
                    // reply's first item is null or empty, the returned EcDto becomes the goods
                    // page model; other codes and failed lookups do nothing.
                    if (bd.Code == "1")
                    {
                        // Uses the login token when present, otherwise the temporary token.
                        var api2 = new AppClient.LbsApiBase(App.CurApp.baseUrl, string.IsNullOrEmpty(App.CurApp.Token) ? App.CurApp.TempToken : App.CurApp.Token);
                        var res2 = await api2.Do<EcDto>($"api/sku/GetOneByID?id={bd.Id}");
                        if(string.IsNullOrEmpty(res2.Item1))
                        {
                            IoC.Get<INavigationService>()
                                .For<GoodsViewModel>()
                                .WithParam(g=>g.Model, res2.Item2)
                                .Navigate();
                        }
                    }
                });
                SearchCmd = new Command(o =>
                {
                    var key = (string)o;
                    IoC.Get<INavigationService>()
                        .For<SearchSuggestViewModel>()
                        .WithParam(g => g.SearchKeyWords, key)
                        .Navigate();
                });
                PidSearchCmd = new Command(o =>
                {
                    var qe = o as QuickEntry;
                    // "农家乐" opens the farm list and "快递上门" either routes to login with ReturnFlag
                    // 1 and GotoFlag 5 when there is no token, or resets the share flags and rate
                    // before opening the send page; any other name filters the list in place.
                    if(qe.Name=="农家乐")
                    {
                        IoC.Get<INavigationService>().NavigateToViewModelAsync<FarmListViewModel>();
                        return;
                    }
                    else if (qe.Name == "快递上门")
                    {
                        if (string.IsNullOrEmpty(App.CurApp.Token))
                        {
                            App.CurApp.ReturnFlag = 1;
                            App.CurApp.GotoFlag = 5;
                            App.CurApp.ExecuteSetting("登录");
                        }
                        else
                        {
                            App.CurApp.WXShareFlag = false;
                            App.CurApp.QQShareFlag = false;
                            App.CurApp.WeiBoShareFlag = false;
                            App.CurApp.ShareRate = 0;
                            var api3 = new AppClient.ApiBase(App.CurApp.baseUrl, App.CurApp.Token);
                            // The request is started without awaiting, so navigation does not wait
                            // for it.
                            api3.Do<string>("api/Account/ClearShareRate");
                            IoC.Get<INavigationService>().NavigateToViewModelAsync<PleaseSendViewModel>();
                        }
                        return;
                    }
                    else
                    {
                        curQuick = qe;
                        // Type and Sub are cleared so a quick entry does not combine with an
                        // earlier category pick.
                        GoodsVM.Model.Item1.Type = null;
                        GoodsVM.Model.Item1.Sub = null;
                        // These two names filter by Checked with no PId; any other name becomes
                        // the PId with Checked false, e.g. "团购专区" gives PId "团购专区", Checked false,
                        // then a refresh.
                        if (qe.Name == "预售"|| qe.Name == "爱心扶贫")
                        {
                            GoodsVM.Model.Item1.Checked = true;
                            GoodsVM.Model.Item1.PId = null;
                        }
                        else
                        {
                            GoodsVM.Model.Item1.PId = qe.Name;
                            GoodsVM.Model.Item1.Checked = false;
                        }
                        this.GoodsVM.MyRefreshCmd.Execute(null);
                    }
                });
            }

            // Runs after GoodsVM exists, so the setter gives the new filter its default Unit.
            CurRegName = "汉寿县";
            //更新广告栏
            MessagingCenter.Unsubscribe<GoodsListViewModel, bool>(this, "RefreshAds");
            // The sender's bool decides whether the ad bar is shown at full height.
            MessagingCenter.Subscribe<GoodsListViewModel, bool>(this, "RefreshAds", (s, p) => {
                ShowAds = p;
                NotifyOfPropertyChange(() => AdsHeight);
            });

            //刷新QuickIcons
            MessagingCenter.Unsubscribe<RootViewModel, string>(this, "RefreshIcons");
            MessagingCenter.Subscribe<RootViewModel, string>(this, "RefreshIcons", (s, p) => {
                // Only the width notification is raised; QuickWidth recomputes from DeviceInfo
                // when read.
                NotifyOfPropertyChange(() => QuickWidth);
            });
        }

        /// <summary>
        /// shopflag0商城，1特色馆，2新零售
        /// </summary>
        void SetIcons()
        {
            // ShopFlag 0, 1 and 2 each get a fixed list wired to PidSearchCmd; for any other value
            // QuickEntries keeps its previous list, yet both notifications still fire.
            if (App.CurApp.ShopFlag == 0)
            {
                var qes = new List<QuickEntry>();
                qes.Add(new QuickEntry { Name = "农家土产", Cmd = PidSearchCmd, Img = "TalroVia.Imgs.ttc.png" });
                qes.Add(new QuickEntry { Name = "团购预售", Cmd = PidSearchCmd, Img = "TalroVia.Imgs.tgys.png" });
                qes.Add(new QuickEntry { Name = "限时秒杀", Cmd = PidSearchCmd, Img = "TalroVia.Imgs.ms.png" });
                qes.Add(new QuickEntry { Name = "特价商品", Cmd = PidSearchCmd, Img = "TalroVia.Imgs.tj.png" });
                qes.Add(new QuickEntry { Name = "品牌仓", Cmd = PidSearchCmd, Img = "TalroVia.Imgs.lymm.png" });
                QuickEntries = qes;
            }
            else if (App.CurApp.ShopFlag == 1)
            {
                var qes = new List<QuickEntry>();
                qes.Add(new QuickEntry { Name = "生态农品", Cmd = PidSearchCmd, Img = "TalroVia.Imgs.xian.png" });
                qes.Add(new QuickEntry { Name = "团购专区", Cmd = PidSearchCmd, Img = "TalroVia.Imgs.lymm.png" });
                qes.Add(new QuickEntry { Name = "爱心扶贫", Cmd = PidSearchCmd, Img = "TalroVia.Imgs.xmsc.png" });
                QuickEntries = qes;
            }
            else if (App.CurApp.ShopFlag == 2)
            {
                var qes = new List<QuickEntry>();
                qes.Add(new QuickEntry { Name = "拜托啦冰箱", Cmd = PidSearchCmd, Img = "TalroVia.Imgs.ts.png" });
                qes.Add(new QuickEntry { Name = "生活超市", Cmd = PidSearchCmd, Img = "TalroVia.Imgs.cs.png" });
                QuickEntries = qes;
            }
            NotifyOfPropertyChange(() => QuickEntries);
            NotifyOfPropertyChange(() => QuickWidth);
        }

        private void GoodsCatVM_OnSelected(GoodsCategoryTreeNode obj)
        {
            // GetIds yields three ids used as PId, Type and Sub; nothing changes unless the node
            // is selected and the first id is non-null.
            var tp = GoodsCatVM.GetIds(obj);
            if (obj != null && obj.IsSelected)
            {
                if(tp.Item1 != null)
                {
                    GoodsVM.Model.Item1.PId = tp.Item1;
                    // A current quick entry named "他乡特色" replaces the PId with that name while
                    // Type and Sub still come from the node.
                    if (curQuick.Name == "他乡特色")
                    {
                        GoodsVM.Model.Item1.PId = "他乡特色";
                    }
                    GoodsVM.Model.Item1.Type = tp.Item2;
                    GoodsVM.Model.Item1.Sub = tp.Item3;
                    this.GoodsVM.MyRefreshCmd.Execute(null);
                }
            }
        }

        protected override Task OnSelected()
        {

            DependencyService.Get<IDataCollect>().OnPageStart("EcHomeView");
            // Rebuilt on every selection so a changed ShopFlag shows the matching tiles.
            SetIcons();
            // The continuation runs on the captured UI context, and Unwrap makes the returned task
            // finish only after the async body, including FirstLoad, completes.
            return base.OnSelected()
                .ContinueWith(async t =>
                {
                    // Once the flag is set, later selections only report the page and rebuild
                    // icons.
                    if (!App.CurApp.ShopHomeSelected)
                    {
                        App.CurApp.ShopHomeSelected = true;
                        GoodsVM.Model.Item1.Checked = false;
                        var refreshFlag = false;
                        // ShopFlag 2 defaults to "生活超市", others to "生态农品"; a refresh is forced
                        // when the previous PId belongs to the other shop kind (or, for flag 2, is
                        // null), otherwise FirstLoad runs, e.g. flag 0 with PId "生活超市" refreshes.
                        if (App.CurApp.ShopFlag == 2)
                        {
                            if(GoodsVM.Model.Item1.PId=="生态农品"|| GoodsVM.Model.Item1.PId == "团购专区" || GoodsVM.Model.Item1.PId == null)
                            {
                                refreshFlag = true;
                            }
                            GoodsVM.Model.Item1.PId = "生活超市";
                        }
                        else
                        {
                            if (GoodsVM.Model.Item1.PId == "拜托啦冰箱" || GoodsVM.Model.Item1.PId == "生活超市")
                            {
                            refreshFlag = true;
                            }
                            GoodsVM.Model.Item1.PId = "生态农品";
                        }
                        if (refreshFlag)
                        {
                            GoodsVM.MyRefreshCmd.Execute(null);
                        }
                        else
                        {
                            await GoodsVM.FirstLoad();
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
        }

        protected override Task OnUnselected()
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("EcHomeView");
            return base.OnUnselected();
        }

        /// <summary>
        /// A home tile; PidSearchCmd branches on its Name.
        /// </summary>
        public class QuickEntry
        {
            public string Name { get; set; }

            public ICommand Cmd { get; set; }

            public string Img { get; set; }
        }
    }
}
