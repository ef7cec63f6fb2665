/*
 * Builds a parcel send order and pays for it through the inherited Pay. The region picker and
 * ServicesViewModel return the sender region, receiver region and service point as messages.
 * ShowRegion sets App.CurApp.RegionFlag before opening the picker, so that flag tells which
 * address a returned region is for. BaseAmount adds the service price, the door fee when pickup is
 * chosen, and AddPrice, and each input that moves it calls NotifyAmounts so the inherited totals
 * refresh. NextStep checks the form, copies the totals onto the Order, submits it to
 * api/Senders/Add inside Pay and, once paid, returns to the order centre.
 */
using System;
using System.Globalization;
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
    /// 拜托送: a parcel order. Sender and receiver with their regions, the service point that
    /// handles it, door pickup or not, then payment. Extra pieces and weight are charged later by
    /// the courier (RequestDPriceViewModel).
    /// </summary>
    [Regist(InstanceMode.PerRequest)]
    public class PleaseSendViewModel : PayOrderVM<Order>
    {
        /// <summary>
        /// Sent by App once a share has changed App.ShareRate.
        /// </summary>
        public static string Refresh_ShareRate = "REFRESH_SHARERATE";

        /// <summary>
        /// The region picker's RegionFlag while it picks the sender's or the receiver's region.
        /// </summary>
        const int FromRegionFlag = 2, ToRegionFlag = 3;

        public override string Title => "拜托送";

        public ChoicedRegion SenderRegion { get; private set; }
        public ChoicedRegion TargetRegion { get; private set; }

        /// <summary>
        /// The chosen service point (GetServices): Title, Price = fee per parcel, Price0 = door
        /// pickup fee.
        /// </summary>
        public EcDto Service { get; private set; }

        /// <summary>
        /// SendType 0 means door pickup, and any other value means drop-off at the service point.
        /// The setter writes only 0 or 1.
        /// </summary>
        public bool IsDoor
        {
            get { return Model.SendType == 0; }
            set
            {
                Model.SendType = value ? 0 : 1;
                NotifyOfPropertyChange(() => IsDoor);
                NotifyAmounts();
            }
        }

        public int AddPrice
        {
            get { return Model.AddPrice; }
            set
            {
                // Negative extras are clamped to 0, so AddPrice can never lower BaseAmount.
                Model.AddPrice = value < 0 ? 0 : value;
                NotifyOfPropertyChange(() => AddPrice);
                NotifyAmounts();
            }
        }

        public double DoorFee => IsDoor && Service != null ? Service.Price0 : 0;

        /// <summary>
        /// Example: Price 10, door pickup with Price0 3 and AddPrice 2 give 10 + 3 + 2 = 15. With
        /// no service chosen, the total is AddPrice alone.
        /// </summary>
        public override double BaseAmount => (Service?.Price ?? 0) + DoorFee + AddPrice;

        public ICommand ShowFromRegionCmd { get; }
        public ICommand ShowToRegionCmd { get; }
        public ICommand ShowServicesCmd { get; }

        public PleaseSendViewModel(INavigationService ns)
        {
            NS = ns;
            // Qty starts at 1, so an untouched form passes the piece check in NextStep.
            Model = new Order() { Qty = 1, Weight = 1 };
            ShowFromRegionCmd = new Command(() => ShowRegion(FromRegionFlag, SenderRegion));
            ShowToRegionCmd = new Command(() => ShowRegion(ToRegionFlag, TargetRegion));
            ShowServicesCmd = new Command(() =>
            {
                // Service points are looked up from the sender region, so that region is required
                // before the list opens.
                if (SenderRegion == null)
                {
                    UIHelper.ShowToast(Application.Current.MainPage, "请先选择寄件地址", "缺少输入数据", ToastNotificationType.Warning);
                    return;
                }
                var vm = new ServicesViewModel() { SenderRegion = SenderRegion };
                vm.GetServices();
                PopupHelper.PopupAsync(vm);
            });
            MessagingCenter.Subscribe<ChoiceRegionViewModel, ChoicedRegion>(this, ChoiceRegionViewModel.AllRegSel_MESSAGE_KEY, (s, p) =>
            {
                // The position is built before the flag check. Lng and Lat fall back to 0 when the
                // region has none.
                var loc = new LbsPostion(p.Region.Lng ?? 0, p.Region.Lat ?? 0) { Province = p.ProvinceName, City = p.CityName, District = p.CountyName, Addr = p.FullName };
                // RegionFlag was set by ShowRegion before the picker opened. Any flag other than
                // the two used here leaves this form untouched.
                if (App.CurApp.RegionFlag == FromRegionFlag)
                {
                    SenderRegion = p;
                    Model.From = loc;
                    Model.FromAddr = p.FullName;
                    // Service points are per city, so a new sender region needs a new one.
                    Service = null;
                    NotifyAmounts();
                }
                else if (App.CurApp.RegionFlag == ToRegionFlag)
                {
                    TargetRegion = p;
                    Model.To = loc;
                    Model.TargetAddr = p.FullName;
                }
                else
                    return;
                NotifyOfPropertyChange(() => Service);
                NotifyOfPropertyChange(() => Model);
            });
            MessagingCenter.Subscribe<ServicesViewModel, EcDto>(this, ServicesViewModel.Select_MESSAGE_KEY, (s, p) =>
            {
                // A null selection keeps the current service point.
                if (p == null)
                    return;
                Service = p;
                NotifyOfPropertyChange(() => Service);
                NotifyOfPropertyChange(() => DoorFee);
                NotifyAmounts();
            });
        }

        void ShowRegion(int flag, ChoicedRegion current)
        {
            App.CurApp.RegionFlag = flag;
            var regionVM = IoC.Get<ChoiceRegionViewModel>();
            // When nothing has been picked yet, the picker opens on a fixed default region.
            regionVM.Update(current ?? new ChoicedRegion() { ProvinceName = "湖南", CityName = "常德", CountyName = "汉寿县" });
            PopupHelper.PopupAsync(regionVM);
        }

        protected override GoodsShareViewModel CreateShareVM()
        {
            return new GoodsShareViewModel("拜托送", "寄快递，找拜托啦师傅", "http://h5.shop.example/images/icon_logo.jpg",
                $"http://h5.shop.example/my/regist/?ReferralCode={App.CurApp.UserId}");
        }

        protected override async Task NextStep()
        {
            string err = null;
            // Checks run in order and only the first failure is shown.
            if (string.IsNullOrWhiteSpace(Model.Sender) || string.IsNullOrWhiteSpace(Model.FromTel) || Model.From == null)
                err = "请填写寄件人、电话和寄件地址";
            else if (string.IsNullOrWhiteSpace(Model.Consignee) || string.IsNullOrWhiteSpace(Model.ToTel) || Model.To == null)
                err = "请填写收件人、电话和收件地址";
            else if (Model.Qty < 1)
                err = "请填写件数";
            else if (Service == null)
                err = "请选择服务点";
            if (err != null)
            {
                await UIHelper.ShowToast(Application.Current.MainPage, err, "缺少输入数据", ToastNotificationType.Error);
                return;
            }
            // Service cannot be null here, because the check above returned otherwise.
            Model.ExpressId = Service.Id;
            Model.ExpressDesc = Service.Title;
            Model.DeliveryType = IsDoor ? "上门取件" : "送到服务点";
            Model.DoorFee = DoorFee;
            // The courier's surcharge form reads the door fee per extra piece from To.District.
            Model.To.District = DoorFee.ToString(CultureInfo.InvariantCulture);
            // Price is the amount before discounts. Price2 is what is charged after the share
            // discount and any points.
            Model.Price = (decimal)BaseAmount;
            Model.Price2 = (decimal)Amount;
            Model.PayType = PayType.Key;
            // Points are recorded only when UseScore is on; otherwise 0 is sent.
            Model.Score = UseScore ? UseCount : 0;
            Model.ShareRate = App.CurApp.ShareRate;
            Model.ShareMoney = ShareMoney;
            Model.ReferralCode = App.CurApp.UserId.ToString();
            Model.UpT = DateTime.Now;
            // The submit callback runs inside Pay after any WeChat prepay, so mId and oId are the
            // pay ids Pay has settled on.
            var errStr = await Pay($"拜托送 {Model.Qty}件", "P", "api/Senders", async (mId, oId) =>
            {
                Model.PayOId = mId;
                Model.OId = oId;
                var tok = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>("api/Senders/Add", false, Model);
                // A later retry pays this same order instead of placing a new one.
                if (string.IsNullOrEmpty(tok.Item1) && string.IsNullOrEmpty(Model.Id))
                    Model.Id = JObject.Parse(tok.Item2)["Id"]?.ToString();
                return tok;
            });
            // Null means the user gave up in the wallet, so no message is shown.
            if (errStr == null)
                return;
            if (errStr != "")
            {
                await UIHelper.ShowToast(Application.Current.MainPage, errStr, "支付失败", ToastNotificationType.Error);
                return;
            }
            // The toast is not awaited, so navigation starts while it shows.
            UIHelper.ShowToast(Application.Current.MainPage, "请等待师傅上门取件", "下单成功", ToastNotificationType.Success);
            // Back on the parcels tab, with its list refreshed.
            await NS.GoBackToRootAsync(true);
            var root = IoC.Get<RootViewModel>();
            // Selects the order centre tab in the root tab list, then the order centre's first
            // tab.
            root.GoIndex(root.Datas.FindIndex(d => d is OrderCenterViewModel));
            IoC.Get<OrderCenterViewModel>().GoIndex(0);
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("PleaseSendView");
            base.OnActivate();
            // Amounts are re-announced on each activation, because App.CurApp.ShareRate and the
            // share flags can change while the page is away.
            NotifyAmounts();
            // Balance and points load in the background. Pay reloads them before it checks the
            // balance.
            Task.Run(LoadMyValues);
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("PleaseSendView");
            base.OnDeactivate(close);
        }
    }
}
