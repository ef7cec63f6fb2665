/*
 * Loads a category's goods five per page from api/sku/GetList and pairs them into two-per-row
 * EcDtoItems for the list. The query is built from the category held in Model.Item1 and the
 * current location. An expired login clears the stored token and falls back to a temporary one.
 * The commands wrap the base refresh and load-more with "RefreshAds" messages. Add-to-cart sends a
 * one-unit clone under MESSAGE_KEY_AddToCart, and the detail command navigates to GoodsViewModel
 * with the chosen goods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.PerLifeTime)]
    public class GoodsListViewModel : ListBase<EcDtoItems>
    {
        public override string Title
        {
            get
            {
                return "商品列表";
            }
        }

        public ICommand AddToCartCmd { get; }
        public ICommand MyRefreshCmd { get; }
        public ICommand MyLoadMoreCmd { get; }
        public ICommand ShowDetailCmd { get; }

        public bool IsTs
        {
            get
            {
                // True only when the category's PId equals this fixed text.
                return Model.Item1.PId == "他乡特色";
            }
        }

        public bool IsGroup(EcDto model)
        {
            return model.Checked;
        }
        public static string MESSAGE_KEY_AddToCart = "ADDTOCART";
        /// <summary>
        /// Gives 0 on Android and 0.1 on other platforms.
        /// </summary>
        public double BtnOpacity { get { return Device.OS == TargetPlatform.Android ? 0 : 0.1; } }
        protected override async Task<Tuple<bool, IEnumerable<EcDtoItems>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
        {
            // PageSize is reset to five on every fetch, whatever value was set before.
            PageSize = 5;
            // Uses the login Token when one is present, otherwise the TempToken.
            LbsApiBase api = new LbsApiBase(App.CurApp.baseUrl, string.IsNullOrEmpty(App.CurApp.Token) ? App.CurApp.TempToken : App.CurApp.Token);
            // Both coordinates stay 0 when no location is known.
            double lat = 0;
            double lng = 0;
            if (App.CurApp.CurLoc != null && App.CurApp.CurLoc.Location != null)
            {
                lat = App.CurApp.CurLoc.Location.Lng;
                lng = App.CurApp.CurLoc.Location.Lat;
            }
            // Item1 fields that are null format as empty text. Sorting is fixed to SaleAll,
            // descending.
            resUrl = string.Format("api/sku/GetList?page={0}&x={1}&y={2}&isPre={3}&tag={4}&type={5}&sub={6}&pId={7}&groupId={8}&keyStr={9}&sort=SaleAll&isDescending=true",
                page, lat, lng, Model.Item1?.Checked, Model.Item1?.Tag, Model.Item1?.Type, Model.Item1?.Sub,
                Model.Item1?.PId, Model.Item1?.Code, Model.Item1?.Name);

            var ret = (await api.Do<IEnumerable<EcDto>>(resUrl, true, null));

            Tuple<string, IEnumerable<EcDto>> tok = ret;
            // A non-empty first item means the login expired. The stored access_token and Token
            // are cleared, a temp token is fetched, and a full refresh runs once (not when no login
            // token was sent). The false flag returned below marks this page as failed.
            if (!string.IsNullOrEmpty(tok.Item1))
            {
                var hadToken = !string.IsNullOrEmpty(App.CurApp.Token);
                PropertiesHelper.Remove(App.CurApp, "access_token");
                App.CurApp.Token = null;
                await App.CurApp.GetTempToken();
                if (hadToken) RefreshCmd.Execute(null);
            }

            var datas = new List<EcDtoItems>();
            datas.Clear();
            // An even index starts a new row and an odd index fills Item2 of row i/2. For example,
            // five goods give three rows, and the last row's Item2 stays null.
            for (int i = 0; i < tok.Item2.Count(); i++)
            {
                EcDtoItems d = null;
                if (i % 2 == 0)
                {
                    d = new EcDtoItems();
                    d.Item1 = tok.Item2.ToList()[i];
                    datas.Add(d);
                }
                else
                {
                    d = datas[((int)(i / 2))];
                    d.Item2 = tok.Item2.ToList()[i];
                }
            }

            // On iOS, for pages after the first, it counts the rows of the "lst" ListView in the
            // home view. Five or fewer rows send RefreshAds true, and more rows send false.
            if (Device.OS == TargetPlatform.iOS && page > 0)
            {
                var lst = ViewLocator.LocateForModel(IoC.Get<EcHomeViewModel>(), null, null).FindByName<ListView>("lst");
                int real = 0;
                foreach (var item in lst.ItemsSource)
                {
                    real++;
                }
                if (real <= 5)
                {
                    MessagingCenter.Send<GoodsListViewModel, bool>(this, "RefreshAds", true);
                }
                else
                {
                    MessagingCenter.Send<GoodsListViewModel, bool>(this, "RefreshAds", false);
                }
            }

            // An empty result for this fixed category shows a toast asking the user to turn on
            // location.
            if (Model.Item1?.PId == "生活超市" && datas.Count == 0)
            {
                UIHelper.ShowToast(Application.Current.MainPage, "附近暂时没有生活超市，请确认已开启自动定位。", "温馨提示：");
            }

            // The flag is true only when the first item is empty, meaning the login had not
            // expired.
            return new Tuple<bool, IEnumerable<EcDtoItems>>(string.IsNullOrEmpty(tok.Item1), datas);
        }

        public async Task FirstLoad()
        {
            // Loads only when nothing has been loaded yet, so revisiting the list keeps its rows.
            if (Datas == null || Datas.Count == 0)
                await LoadData(true);
        }

        /// <summary>
        /// On non-Android platforms this remembers the last page that load-more requested.
        /// MyRefreshCmd resets it to 0.
        /// </summary>
        int oldNextPage = 0;
        public GoodsListViewModel()
        {
            AddToCartCmd = new Command((o) =>
            {
                var ec = (EcDto)o;
                // Only a Qty of exactly zero is blocked here.
                if (ec.Qty == 0)
                {
                    UIHelper.ShowToast(Application.Current.MainPage, "暂时无货，请更换产品或等待到货。", "温馨提示：");
                    return;
                }
                // The clone lets Qty be set to 1 without changing the item shown in the list.
                var neo = DataHelper.Clone(ec);
                neo.Qty = 1;
                MessagingCenter.Send<GoodsListViewModel, EcDto>(this, GoodsListViewModel.MESSAGE_KEY_AddToCart, neo);
            });
            MyRefreshCmd = new Command((o) =>
            {
                oldNextPage = 0;
                RefreshCmd.Execute(null);
                // Only Android asks for an ad refresh after a pull-to-refresh.
                if (Device.OS == TargetPlatform.Android)
                {
                    MessagingCenter.Send<GoodsListViewModel, bool>(this, "RefreshAds", true);
                }
            });
            MyLoadMoreCmd = new Command((o) =>
            {
                // On Android, load-more runs whenever no load is in progress and more pages exist,
                // and each run sends RefreshAds false.
                if (Device.OS == TargetPlatform.Android)
                {
                    if (!InLoading && IsHadMore)
                    {
                        LoadMoreCmd.Execute(null);
                        MessagingCenter.Send<GoodsListViewModel, bool>(this, "RefreshAds", false);
                    }
                }
                else
                {
                    if (!InLoading && IsHadMore)
                    {
                        // A load fires only when NextPage is exactly one past the remembered page.
                        // For example, after a refresh oldNextPage is 0; with NextPage 1 the load
                        // runs and oldNextPage becomes 1. Further triggers are then ignored until
                        // NextPage reaches 2.
                        if (oldNextPage == NextPage - 1)
                        {
                            oldNextPage = NextPage;
                            LoadMoreCmd.Execute(null);
                        }
                    }
                }
            });
            ShowDetailCmd = new Command((o) =>
            {
                // The parameter is cast to EcDto, so any other type throws before navigation.
                IoC.Get<INavigationService>()
                 .For<GoodsViewModel>()
                 .WithParam(g => g.Model, (EcDto)o)
                 .Navigate();
            });
        }
    }
}
