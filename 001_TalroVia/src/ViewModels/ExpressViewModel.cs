/*
 * Ships a shop order. TextChangedHandler takes a typed or scanned tracking number, asks the
 * tracking API which carriers it may belong to, and shows the first one along with the button.
 * GoDeliveryCmd first subscribes the number for tracking, then registers the parcel against
 * ShopOrder. On success it closes, shows a toast and sends the number under Refresh_MESSAGE_KEY.
 * Any failure is shown through SetErr, which keeps errStr and IsErr in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient;
using Newtonsoft.Json;
using Plugin.Toasts;
using TalroVia.Service.Entity;
using TalroVia.Services;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 去发货: the seller types or scans a tracking number, picks the carrier that the tracking API
    /// suggests, and registers the parcel against the shop order.
    /// </summary>
    [Regist(InstanceMode.Transient)]
    public class ExpressViewModel : PopupPageBaseVM
    {
        /// <summary>
        /// Sent with the tracking number once the parcel is registered.
        /// </summary>
        public static string Refresh_MESSAGE_KEY = "REFRESH_EXPRESS";

        /// <summary>
        /// Its Id becomes the parcel's OrderCode, so it must be set before GoDeliveryCmd runs.
        /// </summary>
        public EcDto ShopOrder { get; set; }

        /// <summary>
        /// 0 = a shop order (the only kind sent here); the located address is shown for others.
        /// </summary>
        public int OrderType { get; set; }

        public string Address { get; set; }

        public string LogisticCode { get; set; }

        /// <summary>
        /// Replaced for each new number and cleared while a lookup is pending.
        /// </summary>
        public IEnumerable<Shipper> Shippers { get; private set; }

        public Shipper Shipper { get; set; }

        public bool ShowShipper => Shippers != null && Shippers.Any();

        public string BtnText => "确认发货";

        bool _showBtn;
        public bool ShowBtn
        {
            get { return _showBtn; }
            set
            {
                _showBtn = value;
                NotifyOfPropertyChange(() => ShowBtn);
            }
        }

        /// <summary>
        /// Empty or null hides the error line through IsErr.
        /// </summary>
        public string errStr { get; set; }

        public bool IsErr => !string.IsNullOrEmpty(errStr);

        public ICommand GoDeliveryCmd { get; }

        public ExpressViewModel()
        {
            GoDeliveryCmd = new Command(async () =>
            {
                // Needs both a carrier and a number; the button is shown only once a carrier
                // exists.
                if (Shipper == null || string.IsNullOrEmpty(LogisticCode))
                {
                    SetErr("请输入快递单号并选择快递公司！");
                    return;
                }
                // Both the success path and the catch reach the reset below; the early return
                // above runs before busy is set.
                IsBusy = true;
                try
                {
                    // Tracking is subscribed first, so the order only shows carriers that report back.
                    var code = LogisticCode;
                    // The tracking call runs off the UI thread, and its JSON reply is parsed into
                    // SubResult.
                    var sub = JsonConvert.DeserializeObject<SubResult>(await Task.Run(() => DependencyService.Get<IKdApi>().SubExpress(Shipper.ShipperCode, code)));
                    if (sub == null || !sub.Success)
                    {
                        // A reply with no reason falls back to a fixed message.
                        SetErr(sub?.Reason ?? "物流订阅失败，请稍后再试！");
                    }
                    else
                    {
                        var model = new Ec_Express() { OrderCode = ShopOrder.Id, ShipperCode = Shipper.ShipperCode, ShipperName = Shipper.ShipperName, LogisticCode = code };
                        var res = await new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>("api/OrderEc/AddExpress", false, model);
                        if (string.IsNullOrEmpty(res.Item1))
                        {
                            // Runs the base cancel command before telling others of the shipment.
                            GoCancelCmd.Execute(null);
                            UIHelper.ShowToast(Application.Current.MainPage, $"{Shipper.ShipperName} {code}", "已发货", ToastNotificationType.Success);
                            MessagingCenter.Send(this, Refresh_MESSAGE_KEY, code);
                        }
                        else
                        {
                            SetErr(res.Item1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SetErr(ex.GetAllMsg());
                }
                IsBusy = false;
            });
        }

        /// <summary>
        /// Asks the tracking API for the carriers of the typed number (6 characters or more); the
        /// button shows once one is found. A reply for a number typed over meanwhile is dropped; an
        /// emptied number shows the error text.
        /// </summary>
        public async void TextChangedHandler(string newCode)
        {
            // Every keystroke clears the old carriers and hides the button before any lookup
            // starts.
            LogisticCode = newCode;
            Shippers = null;
            Shipper = null;
            ShowBtn = false;
            SetErr(string.IsNullOrEmpty(newCode) ? "请输入快递单号并选择快递公司！" : "");
            NotifyShippers();
            // Numbers under 6 characters send no request; "12345" stops here and "123456" is
            // looked up.
            if (string.IsNullOrEmpty(newCode) || newCode.Length < 6)
                return;
            IdentifyResult result = null;
            try
            {
                result = JsonConvert.DeserializeObject<IdentifyResult>(await Task.Run(() => DependencyService.Get<IKdApi>().IdentifyExpress(newCode)));
            }
            catch (Exception ex)
            {
                // An error is shown only if the number is still the one being typed.
                if (newCode == LogisticCode)
                    SetErr(ex.GetAllMsg());
                return;
            }
            // A late reply is dropped: typing "1234567" then "12345678" discards the reply for the
            // shorter number.
            if (newCode != LogisticCode)
                return;
            Shippers = result?.Shippers;
            // The first suggested carrier is preselected.
            Shipper = Shippers?.FirstOrDefault();
            NotifyShippers();
            if (Shipper == null)
                SetErr("未能识别该快递单号，请确认后再试！");
            // The button appears only when a carrier was found.
            ShowBtn = Shipper != null;
        }

        public void HandleScanResult(ZXing.Result result)
        {
            // An empty scan leaves the current number as it is.
            if (result == null || string.IsNullOrEmpty(result.Text))
                return;
            TextChangedHandler(result.Text);
            // TextChangedHandler does not notify LogisticCode, so the entry shows the scanned text
            // only through this call.
            NotifyOfPropertyChange(() => LogisticCode);
        }

        void NotifyShippers()
        {
            NotifyOfPropertyChange(() => Shippers);
            NotifyOfPropertyChange(() => Shipper);
            NotifyOfPropertyChange(() => ShowShipper);
        }

        void SetErr(string err)
        {
            // Both notifications are needed because IsErr is derived from errStr.
            errStr = err;
            NotifyOfPropertyChange(() => errStr);
            NotifyOfPropertyChange(() => IsErr);
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("ExpressView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("ExpressView");
            base.OnDeactivate(close);
        }
    }
}
