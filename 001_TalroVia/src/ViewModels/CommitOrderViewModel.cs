/*
 * Checkout for the lines in Datas. Shop rows carry a delivery fee that is counted only when that
 * shop has goods in the order. The delivery address comes from one of three sources: the shared
 * region picker under flag 5, the saved-address list through SearchAddressMessage, or the default
 * saved address loaded on activation. NextStep checks the inputs and may save the address. It then
 * builds an EcDto with the goods lines serialized and passes a callback to the base Pay, which
 * calls the route for a new order or for paying an existing one. After a successful payment the
 * cart is told which lines to remove, and the single instance is reset for the next checkout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Plugin.Toasts;
using TalroVia.Models;
using TalroVia.Service.Entity;
using TalroVia.Services;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 确认订单: checkout of the cart lines in Datas (shop rows carry the delivery fee). One
    /// instance, so the cart can set Model.Id ("" = new order, an order number = pay that order
    /// again) before navigating here.
    /// </summary>
    [Regist(InstanceMode.Singleton)]
    public class CommitOrderViewModel : PayOrderVM<EcDto>
    {
        /// <summary>
        /// The message sends the ids of the ordered lines so the cart can drop them; it goes out
        /// only after a new order is paid.
        /// </summary>
        public static string MESSAGE_KEY_RemoveCart = "REMOVECART";

        /// <summary>
        /// The region picker's RegionFlag while it is opened from this page.
        /// </summary>
        const int RegionFlag = 5;

        public override string Title => "确认订单";

        List<ShoppingCartItem> _datas = new List<ShoppingCartItem>();
        public IEnumerable<ShoppingCartItem> Datas
        {
            get { return _datas; }
            set
            {
                // A null value becomes an empty list, and ToList keeps a copy of its own.
                _datas = value?.ToList() ?? new List<ShoppingCartItem>();
                // Each new set of lines starts with no points applied.
                UseScore = false;
                NotifyOfPropertyChange(() => Skus);
                NotifyOfPropertyChange(() => DeliveryFee);
            }
        }

        /// <summary>
        /// Goods rows only; shop rows, which carry fees, are left out.
        /// </summary>
        public IEnumerable<ShoppingCartItem> Skus => _datas.Where(d => d.Data.IsSku).ToList();

        /// <summary>
        /// Sums the goods rows' Amount values, without delivery.
        /// </summary>
        public override double BaseAmount => Skus.Sum(d => d.Amount);

        /// <summary>
        /// The fee of each shop that has goods in the order.
        /// </summary>
        public double DeliveryFee => _datas.Where(d => d.Data.IsShop && _datas.Any(g => g.Data.IsSku && g.Data.Code == d.Data.Code)).Sum(d => d.Data.Price);

        /// <summary>
        /// A shop row counts only when a goods row shares its Code. For example, shop A with fee 5
        /// and goods, plus shop B with fee 8 and none, gives 5.
        /// </summary>
        protected override double OtherAmount => DeliveryFee;

        /// <summary>
        /// The delivery address line.
        /// </summary>
        public string SenderRegionDesc
        {
            // Null until a location exists.
            get { return Model.Loc?.Addr; }
            set
            {
                // Typing before any location was set creates an empty one, so the text has
                // somewhere to go.
                if (Model.Loc == null)
                    Model.Loc = new LbsPostion();
                Model.Loc.Addr = value;
                NotifyOfPropertyChange(() => SenderRegionDesc);
            }
        }

        public ICommand ShowChoiceRegionCmd { get; }
        public ICommand SearchAddressCmd { get; }

        /// <summary>
        /// Set while the saved-address list was opened from here, so that a pick made there on
        /// another occasion is not taken.
        /// </summary>
        bool searchingAddress;

        public CommitOrderViewModel(INavigationService ns)
        {
            NS = ns;
            ShowChoiceRegionCmd = new Command(() =>
            {
                App.CurApp.RegionFlag = RegionFlag;
                var regionVM = IoC.Get<ChoiceRegionViewModel>();
                // Preselects the levels of the current location, or fixed default names for each
                // level that is missing.
                regionVM.Update(new ChoicedRegion() { ProvinceName = Model.Loc?.Province ?? "湖南", CityName = Model.Loc?.City ?? "常德", CountyName = Model.Loc?.District ?? "汉寿县" });
                PopupHelper.PopupAsync(regionVM);
            });
            SearchAddressCmd = new Command(async () =>
            {
                // Set before navigating, so only a pick made on this trip is taken by the handler
                // below.
                searchingAddress = true;
                await NS.NavigateToViewModelAsync<MyAddressViewModel>();
            });
            // Subscribed once in the constructor of the single instance. The flag check drops
            // replies meant for other pages.
            MessagingCenter.Subscribe<ChoiceRegionViewModel, ChoicedRegion>(this, ChoiceRegionViewModel.AllRegSel_MESSAGE_KEY, (s, p) =>
            {
                if (App.CurApp.RegionFlag != RegionFlag)
                    return;
                // Missing coordinates become 0, and a whole new location replaces the old one.
                SetAddress(new LbsPostion(p.Region.Lng ?? 0, p.Region.Lat ?? 0) { Province = p.ProvinceName, City = p.CityName, District = p.CountyName, Addr = p.FullName });
            });
            MessagingCenter.Subscribe<object, BaseDto>(this, AppMessagingCenter.SearchAddressMessage, async (s, addr) =>
            {
                if (!searchingAddress)
                    return;
                // Cleared at once, so a later pick in the list is ignored until the list is opened
                // from here again.
                searchingAddress = false;
                Model.Name = addr.Name;
                Model.Tel = addr.Code;
                SetAddress(addr.Loc);
                // Leaves the saved-address list and returns here.
                await NS.GoBackAsync();
            });
        }

        void SetAddress(LbsPostion loc)
        {
            Model.Loc = loc;
            NotifyOfPropertyChange(() => SenderRegionDesc);
            // EcDto raises no change events, so the name and phone entries refresh through Model.
            NotifyOfPropertyChange(() => Model);
        }

        /// <summary>
        /// Text typed into the address entry.
        /// </summary>
        public void TextChangedHandler(string text)
        {
            // Writing only when the text differs avoids a notify loop between the entry and the
            // property.
            if (text != SenderRegionDesc)
                SenderRegionDesc = text;
        }

        protected override GoodsShareViewModel CreateShareVM()
        {
            // The share page is built from the first goods row.
            return new GoodsShareViewModel(Skus.First().Data);
        }

        protected override async Task NextStep()
        {
            // Receiver, phone and address text are required.
            if (string.IsNullOrWhiteSpace(Model.Name) || string.IsNullOrWhiteSpace(Model.Tel) || string.IsNullOrWhiteSpace(SenderRegionDesc))
            {
                await UIHelper.ShowToast(Application.Current.MainPage, "请填写收货人、电话和地址", "缺少输入数据", ToastNotificationType.Error);
                return;
            }
            var api = new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token);
            // Checked asks to keep the address as a saved one; the order goes on whatever this
            // call returns.
            if (Model.Checked)
            {
                // 保存为常用地址
                await api.Do<string>("api/Account/AddAddressItem", false, new BaseDto() { Name = Model.Name, Code = Model.Tel, Loc = Model.Loc });
            }
            // An empty Id means a new order; an order number means paying that order again.
            var isNew = string.IsNullOrEmpty(Model.Id);
            // The lines travel as protobuf under the order's Title, where EcDto.Details reads them.
            var lines = Skus.Select(d =>
            {
                // Clones leave the cart rows untouched. Price is the promotional price unless the
                // item is normal, and Unit carries the thumbnail.
                var line = DataHelper.Clone(d.Data);
                line.Qty = (int)d.Count;
                line.Price = d.Data.IsNormal ? d.Data.Price : d.Data.PromotionalPrice;
                line.Unit = d.Data.Thumbnail;
                return line;
            }).ToList();
            // Qty is the total number of units, so lines with counts 2 and 3 give 5. Score is sent
            // only when points are used, and Price0 carries the delivery fee separately from the
            // total.
            var order = new EcDto()
            {
                Id = Model.Id,
                Name = Model.Name,
                Tel = Model.Tel,
                Loc = Model.Loc,
                Desc = Model.Desc,
                Title = "lines",
                Data = new Dictionary<string, byte[]> { { "lines", PbfHelper.Serialize(lines) } },
                Qty = lines.Sum(l => l.Qty),
                Price = Amount,
                Price0 = DeliveryFee,
                Score = UseScore ? UseCount : 0,
                ShareRate = App.CurApp.ShareRate,
                ShareMoney = ShareMoney,
            };
            // A new order uses Add; an existing one picks its pay route by PayType.Key, where 0
            // and 1 have routes of their own and any other key takes the last one.
            var route = isNew ? "Add" : PayType.Key == 0 ? "ReGoWeiXinPay" : PayType.Key == 1 ? "ReGoMyPay" : "ReGoAliPay";
            // For example, a first line named X and 5 units give "购买 X 等5件".
            var title = $"购买 {lines.First().Name} 等{order.Qty}件";
            // Pay runs the callback with two ids that go into the query string, and returns null,
            // an empty string or an error text.
            var errStr = await Pay(title, "E", "api/OrderEc", async (mId, oId) =>
            {
                var tok = await api.Do<string>($"api/OrderEc/{route}?payType={PayType.Key}&mId={mId}&oId={oId}", false, order);
                // A later retry pays this same order instead of placing a new one.
                if (isNew && string.IsNullOrEmpty(tok.Item1))
                    order.Id = Model.Id = JObject.Parse(tok.Item2)["Id"]?.ToString();
                return tok;
            });
            // Null means payment did not finish, empty means success, and any other text is the
            // error shown below.
            if (errStr == null)
            {
                // The wallet came back unpaid: the order stays unpaid, to be paid again here or by 去付款.
                await UIHelper.ShowToast(Application.Current.MainPage, "订单尚未支付", "支付未完成", ToastNotificationType.Warning);
                return;
            }
            if (errStr != "")
            {
                await UIHelper.ShowToast(Application.Current.MainPage, errStr, "支付失败", ToastNotificationType.Error);
                return;
            }
            // Only a new order clears its lines from the cart; paying an old order again leaves
            // the cart alone.
            if (isNew)
                MessagingCenter.Send<CommitOrderViewModel, IEnumerable<string>>(this, MESSAGE_KEY_RemoveCart, lines.Select(l => l.Id).ToList());
            // The instance is shared, so the order and lines are reset; a null Datas becomes an
            // empty list.
            Model = new EcDto();
            Datas = null;
            // Not awaited, so the page goes back while the toast shows.
            UIHelper.ShowToast(Application.Current.MainPage, "下达订单成功", "支付成功", ToastNotificationType.Success);
            await NS.GoBackAsync();
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("CommitOrderView");
            base.OnActivate();
            // Datas and Model may have been set before navigating here, so the amounts and the
            // address are refreshed on every activation.
            NotifyAmounts();
            NotifyOfPropertyChange(() => Model);
            NotifyOfPropertyChange(() => SenderRegionDesc);
            // Runs off the UI thread; the user's own values load before the default address is
            // looked up.
            Task.Run(async () =>
            {
                await LoadMyValues();
                // A new order starts with the default saved address.
                if (string.IsNullOrEmpty(Model.Name) && string.IsNullOrEmpty(SenderRegionDesc))
                {
                    var res = await new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<IEnumerable<BaseDto>>("api/Account/GetAddressItems", true);
                    // Takes the address marked default with Qty 1, or else the first one.
                    var addr = res.Item2?.FirstOrDefault(a => a.Qty == 1) ?? res.Item2?.FirstOrDefault();
                    // The address is filled only when the call returned no error and an address
                    // exists.
                    if (string.IsNullOrEmpty(res.Item1) && addr != null)
                    {
                        Model.Name = addr.Name;
                        Model.Tel = addr.Code;
                        SetAddress(addr.Loc);
                    }
                }
            });
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("CommitOrderView");
            base.OnDeactivate(close);
        }
    }
}
