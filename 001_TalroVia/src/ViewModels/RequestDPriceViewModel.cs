/*
 * Drives a popup for an extra charge on an existing order. When ActionType is 1, the price
 * properties use values typed into the popup, and RequestCmd posts them to the server as a
 * price-difference request. When ActionType is 0, they use the order's stored values and the
 * payment controls show. PayCmd pays TotalDPrice by WeChat, account balance or Alipay. The WeChat
 * and Alipay paths first register the payment with the server, then run the wallet, then poll the
 * server until it confirms. Every success broadcasts the updated order under Refresh_MESSAGE_KEY
 * and closes the popup; failures are put in errStr and surfaced through IsErr.
 */
using AppClient;
using TalroVia.Services;
using TalroVia.Utils;
using TalroVia.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Single)]
    public class RequestDPriceViewModel : PopupPageBaseVM
    {
        /// <summary>
        /// Prepay id returned by the WeChat wallet in PayDPrice; it is also stored in
        /// SendOrder.DOId and set back to null once a WeChat payment is confirmed.
        /// </summary>
        public string CurPreId;

        /// <summary>
        /// Builds a 15-character id: "S", eight digits of two-digit year, month, day and hour, then
        /// two zero-padded random numbers of 3 digits each (for example 7 becomes "007").
        /// </summary>
        private string CreateMyId()
        {
            Random r = new Random();
            return "S" + DateTime.Now.ToString("yyMMddHH") + r.Next(1000).ToString("D3") + r.Next(1000).ToString("D3");
        }

        /// <summary>
        /// WeChat payment service resolved in the constructor; Pay returns the prepay id, MyOrderId
        /// is read right after it as the order's DMId, and PayGo launches the wallet for that
        /// prepay id.
        /// </summary>
        IWXPay wp;

        /// <summary>
        /// 返回string为真错误信息串，空记为OK
        /// </summary>
        /// <returns></returns>
        private async Task<string> GoAliPay(string ipayPreId)
        {
            var rData = string.Empty;

            // Only a zero alipayCode leads to polling; it is read again after the poll, so a code
            // that became non-zero meanwhile replaces the poll result with the fixed cancel text.
            if (App.CurApp.alipayCode == 0)
            {
                rData = await UIPrePayIsOK(ipayPreId, false);
                if (App.CurApp.alipayCode != 0) rData = "用户取消及其他";
            }
            else
            {
                rData = "用户取消及其他";
            }
            return rData;
        }

        /// <summary>
        /// Launches the WeChat wallet for the prepay id. A launch error is shown as a toast and
        /// returned as is. After a launch with wxpayCode 0, the server is polled for confirmation;
        /// any other code returns the fixed cancel text, which PayDPrice does not display.
        /// </summary>
        private async Task<string> GoWeiXinPay(string ipayPreId)
        {
            var errStr = await wp.PayGo(ipayPreId);
            if (!string.IsNullOrEmpty(errStr))
            {
                await UIHelper.ShowToast(Application.Current.MainPage, string.Format("{0},请联网后重试", errStr), "微信支付失败", Plugin.Toasts.ToastNotificationType.Warning);
            }
            else
            {
                if (App.CurApp.wxpayCode == 0)
                {
                    errStr = await UIPrePayIsOK(ipayPreId, true);
                }
                else
                {
                    errStr = "用户取消及其他";
                }
            }
            return errStr;
        }

        /// <summary>
        /// Returns null without querying when the id is null or empty; otherwise it marks the page
        /// busy while TaskHelper.RunNTime repeats the server query with the arguments 5 and 6000.
        /// </summary>
        private async Task<string> UIPrePayIsOK(string ipayPreId, bool isWeChatPay = true)
        {
            string rData = null;
            if (!string.IsNullOrEmpty(ipayPreId))
            {
                IsBusy = true;
                Func<string> getIt = () =>
                {
                    // RunNTime takes a plain Func<string>, so RunSync turns the asynchronous query
                    // into a direct string result.
                    return Utils.AsyncHelper.RunSync<string>(() => GetPrePayIsOK(ipayPreId, isWeChatPay));
                };
                // An empty string is the success mark, matching GetPrePayIsOK, which returns ""
                // when the server answers true.
                Func<string, bool> validate = (s) =>
                {
                    return string.IsNullOrEmpty(s);
                };
                rData = await Utils.TaskHelper.RunNTime<string>(getIt, validate, 5, 6000);
                IsBusy = false;
            }
            return rData;
        }

        /// <summary>
        /// Asks the server whether a price-difference payment is settled, at DPayQuery for WeChat
        /// or AliDPayQuery for Alipay, passing the payment id as OId; returns "" for success and an
        /// error text otherwise.
        /// </summary>
        private async Task<string> GetPrePayIsOK(string ipayPreId, bool isWeChatPay = true)
        {
            string errStr = "";
            try
            {
                if (App.CurApp.wxpayCode == 0)
                {
                    var result = await api.Do<string>(string.Format("api/Senders/{0}?OId={1}",
                    string.Format(isWeChatPay ? "DPayQuery" : "AliDPayQuery"),
                    ipayPreId));
                    // The reply is cleaned with ToAz_09, lowercased and trimmed, so only a reply
                    // reading "true" after that counts as paid; anything else yields a message
                    // quoting both tuple items.
                    if (result.Item2.ToAz_09().ToLower().Trim() != "true")//失败
                    {
                        errStr = string.Format("请检查网络或稍后重试,详情：{0}-{1}", result.Item2, result.Item1);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from the call become the returned error text, so callers see them as
                // an ordinary failure.
                errStr = e.GetAllMsg();
            }
            return errStr;
        }

        public Service.Entity.Order SendOrder { get; set; }
        /// <summary>
        /// Chooses between the popup's own values (1) and the values already on SendOrder (any
        /// other value) in every derived price property below.
        /// </summary>
        public int ActionType { get; set; }

        public bool ShowPay
        {
            get
            {
                return ActionType == 0;
            }
        }

        public bool ShowCus
        {
            get
            {
                // True only in pay mode when the order already carries a positive custom charge.
                return ActionType == 0 && SendOrder.CusDPrice > 0;
            }
        }

        public bool IsDoor
        {
            get
            {
                return SendOrder.SendType == 0;
            }
        }

        int _addCount;
        public int AddCount
        {
            get
            {
                // In mode 1 this is the typed count; otherwise the order's count is shown and the
                // setter's value is ignored by the getter.
                return ActionType == 1 ? _addCount : SendOrder.AddCount;
            }
            set
            {
                _addCount = value;
                // The dependent prices are computed on read, so each must be notified here or the
                // bound page keeps stale totals.
                NotifyOfPropertyChange(() => AddCount);
                NotifyOfPropertyChange(() => AddCountPrice);
                NotifyOfPropertyChange(() => AddCountDoorPrice);
                NotifyOfPropertyChange(() => TotalDPrice);
            }
        }
        public double AddCountPrice
        {
            get
            {
                // Unit price times count, for example FPrice 2 with 3 added items gives 6.
                return SendOrder.FPrice * (ActionType == 1 ? AddCount : SendOrder.AddCount);
            }
        }

        public double AddCountDoorPrice
        {
            get
            {
                // The order's District text is parsed as a number; double.Parse throws
                // FormatException if it is not numeric. This amount is not part of TotalDPrice.
                return double.Parse(SendOrder.To.District) * (ActionType == 1 ? AddCount : SendOrder.AddCount);
            }
        }

        private int _addWeight;
        public int AddWeight
        {
            get
            {
                return _addWeight;
            }
            set
            {
                _addWeight = value;
                NotifyOfPropertyChange(() => AddWeightPrice);
                NotifyOfPropertyChange(() => TotalDPrice);
            }
        }

        public double AddWeightPrice
        {
            get
            {
                // In mode 0 this multiplies by SendOrder.Weight, which ReqDPrice overwrites with
                // the typed AddWeight.
                return SendOrder.CPrice * (ActionType == 1 ? AddWeight : SendOrder.Weight);
            }
        }

        private int _farAddPrice;
        public int FarAddPrice
        {
            get
            {
                return _farAddPrice;
            }
            set
            {
                _farAddPrice = value;
                NotifyOfPropertyChange(() => FarAddPrice);
                NotifyOfPropertyChange(() => TotalDPrice);
            }
        }

        private string _cusDPrice;
        public string CusDPrice
        {
            get
            {
                return _cusDPrice;
            }
            set
            {
                _cusDPrice = value;
                NotifyOfPropertyChange(() => CusDPrice);
                NotifyOfPropertyChange(() => TotalDPrice);
            }
        }
        public string CusDPriceDesc { get; set; }

        public double TotalDPrice
        {
            get
            {
                // Sum of count, weight, distance and custom charges. In mode 1 a custom field that
                // is not a whole number counts as 0. Example in mode 1: FPrice 2 × 3 = 6, CPrice
                // 1.5 × 4 = 6, FarAddPrice 5, CusDPrice "10", total 27.
                return AddCountPrice + AddWeightPrice + (ActionType == 1 ? FarAddPrice : SendOrder.FarAddPrice) +
                    (ActionType == 1 ? int.TryParse(CusDPrice, out var cus) ? cus : 0 : SendOrder.CusDPrice);
            }
        }

        public string errStr { get; set; }
        /// <summary>
        /// errStr is a plain auto-property, so each place that changes it raises notifications for
        /// both errStr and IsErr itself.
        /// </summary>
        public bool IsErr
        {
            get
            {
                return !string.IsNullOrEmpty(errStr);
            }
        }

        /// <summary>
        /// Keys 0, 1 and 2 select the WeChat, balance and Alipay branches of PayDPrice.
        /// </summary>
        public Dictionary<int, string> PayTypes { get; set; }
        public KeyValuePair<int, string> PayType { get; set; }
        public bool IsLocal
        {
            get
            {
                // True when the balance branch (key 1) is selected.
                return PayType.Key == 1;
            }
        }

        private double _platBalance;
        public double PlatBalance//用户余额
        {
            get
            {
                return _platBalance;
            }
            set
            {
                _platBalance = value;
                NotifyOfPropertyChange(() => PlatBalance);
            }
        }

        /// <summary>
        /// Created in OnActivate with the current base URL and token; any server call before the
        /// first activation would find it null.
        /// </summary>
        AppClient.ApiBase api;

        public ICommand RequestCmd { get; set; }
        public ICommand PayCmd { get; set; }

        /// <summary>
        /// Commands and pay-type choices are set once here; the per-order state is set in
        /// OnActivate.
        /// </summary>
        public RequestDPriceViewModel()
        {
            wp = DependencyService.Get<IWXPay>();
            RequestCmd = new Command(ReqDPrice);
            PayCmd = new Command(PayDPrice);
            PayTypes = new Dictionary<int, string> { { 0, "微信支付" }, { 1, "余额支付" }, { 2, "支付宝支付" } };
        }

        private async void ReqDPrice(object o)
        {
            errStr = "";
            // A positive custom charge needs a reason, and the whole difference must be above
            // zero; for example an empty reason with CusDPrice "5" stops the request.
            if (int.TryParse(CusDPrice, out var cus) && cus > 0 && string.IsNullOrEmpty(CusDPriceDesc))
            {
                errStr = "请输入自定义加价理由！";
            }
            else if (TotalDPrice <= 0)
            {
                errStr = "无效的差价总额，请确认后再试！";
            }
            NotifyOfPropertyChange(() => errStr);
            NotifyOfPropertyChange(() => IsErr);
            if (string.IsNullOrEmpty(errStr))
            {
                try
                {
                    // The typed values are written into the shared order object before sending, so
                    // subscribers to the refresh message receive the edited order.
                    SendOrder.AddCount = AddCount;
                    SendOrder.Weight = AddWeight;
                    SendOrder.FarAddPrice = FarAddPrice;
                    SendOrder.CusDPriceDesc = CusDPriceDesc;
                    // An empty (or not whole-number) custom field keeps the custom charge already
                    // on the order instead of clearing it.
                    if (int.TryParse(CusDPrice, out cus)) SendOrder.CusDPrice = cus;

                    // Item1 carries the server's error text; an empty Item1 is success.
                    var rData = await api.Do<string>("api/Senders/RequestDPrice", false, SendOrder);
                    if (string.IsNullOrEmpty(rData.Item1))
                    {
                        MessagingCenter.Send<RequestDPriceViewModel, Service.Entity.Order>(this, Refresh_MESSAGE_KEY, SendOrder);
                        GoCancelCmd.Execute(null);
                    }
                    else
                    {
                        errStr = rData.Item1;
                        NotifyOfPropertyChange(() => errStr);
                        NotifyOfPropertyChange(() => IsErr);
                    }
                }
                catch (Exception)
                {
                    // An exception shows a toast and closes the popup, while a server error text
                    // keeps the popup open with the message shown.
                    UIHelper.ShowToast(Application.Current.MainPage, "请求差价失败，请稍后再试！", "错误提示：", Plugin.Toasts.ToastNotificationType.Warning);
                    GoCancelCmd.Execute(null);
                }
            }
        }

        /// <summary>
        /// Callback passed to DoAlipayPay. On a successful wallet result it polls the server with
        /// the DMId set in PayDPrice. A failed result shows its message unless the message is the
        /// fixed text checked below.
        /// </summary>
        private async void OnAliPayResult(bool result, string msg)
        {
            if (result)
            {
                errStr = await GoAliPay(SendOrder.DMId);
                if (!string.IsNullOrEmpty(errStr))
                {
                    errStr = errStr;
                    NotifyOfPropertyChange(() => errStr);
                    NotifyOfPropertyChange(() => IsErr);
                }
                else
                {
                    MessagingCenter.Send<RequestDPriceViewModel, Service.Entity.Order>(this, Refresh_MESSAGE_KEY, SendOrder);
                    GoCancelCmd.Execute(null);
                    UIHelper.ShowToast("支付宝确认订单成功", "支付成功", Plugin.Toasts.ToastNotificationType.Success);
                }
            }
            else
            {
                if (msg != "用户中途取消")
                {
                    errStr = msg;
                    errStr = errStr;
                    NotifyOfPropertyChange(() => errStr);
                    NotifyOfPropertyChange(() => IsErr);
                }
            }
        }
        /// <summary>
        /// Reads the account values list, which needs at least five entries; the second entry is
        /// taken as the balance, and the PlatBalance setter notifies the page.
        /// </summary>
        private async Task LoadPlatBalance()
        {
            var rData = await api.Do<IEnumerable<string>>("api/Account/GetMyValues", true);
            if (string.IsNullOrEmpty(rData.Item1) && rData.Item2.Count() >= 5)
            {
                var list = rData.Item2.ToList<string>();
                PlatBalance = double.Parse(list[1]);
            }
        }
        /// <summary>
        /// Validates the total, refreshes the balance, then branches on PayType.Key. Each branch
        /// records payment ids on SendOrder and posts it to PayDPrice before any wallet step.
        /// </summary>
        private async void PayDPrice(object o)
        {
            errStr = "";
            if (TotalDPrice <= 0)
            {
                errStr = "无效的差价总额，请确认后再试！";
            }
            NotifyOfPropertyChange(() => errStr);
            NotifyOfPropertyChange(() => IsErr);
            if (string.IsNullOrEmpty(errStr))
            {
                // Same fetch as LoadPlatBalance, kept inline because the balance branch also
                // checks this result's error text.
                var rData = await api.Do<IEnumerable<string>>("api/Account/GetMyValues", true);
                if (string.IsNullOrEmpty(rData.Item1) && rData.Item2.Count() >= 5)
                {
                    var list = rData.Item2.ToList<string>();
                    PlatBalance = double.Parse(list[1]);
                }
                if (PayType.Key == 0)
                {
                    App.CurApp.OrderId = "";
                    // The amount goes to the WeChat wallet in cents as text, for example 27.5
                    // becomes "2750".
                    var m = (TotalDPrice) * 100;
                    CurPreId = await wp.Pay(this, "拜托送" + SendOrder.OrderNO + "补差价", string.Format("{0}", m));
                    if (string.IsNullOrEmpty(CurPreId))
                    {
                        errStr = string.Format("发起微信预支付出错啦,请联网后重试");
                        NotifyOfPropertyChange(() => errStr);
                        NotifyOfPropertyChange(() => IsErr);
                        return;
                    }
                    // DOId keeps the wallet prepay id and DMId the id from the payment service;
                    // App.CurApp.OrderId is set to that id as well.
                    SendOrder.DOId = CurPreId;
                    SendOrder.DMId = wp.MyOrderId;
                    App.CurApp.OrderId = wp.MyOrderId;
                    try
                    {
                        // The server learns of the pending payment before the wallet opens, so the
                        // later confirmation query has a record to match.
                        var payData = await api.Do<string>("api/Senders/PayDPrice", false, SendOrder);
                        if (!string.IsNullOrEmpty(payData.Item1))
                        {
                            errStr = payData.Item1;
                            NotifyOfPropertyChange(() => errStr);
                            NotifyOfPropertyChange(() => IsErr);
                        }
                        else
                        {
                            errStr = await GoWeiXinPay(CurPreId);
                            if (!string.IsNullOrEmpty(errStr))
                            {
                                // The fixed cancel text from GoWeiXinPay is kept out of the
                                // visible error.
                                if (errStr != "用户取消及其他")
                                {
                                    errStr = errStr;
                                    NotifyOfPropertyChange(() => errStr);
                                    NotifyOfPropertyChange(() => IsErr);
                                }
                            }
                            else
                            {
                                CurPreId = null;
                                MessagingCenter.Send<RequestDPriceViewModel, Service.Entity.Order>(this, Refresh_MESSAGE_KEY, SendOrder);
                                GoCancelCmd.Execute(null);
                                UIHelper.ShowToast(Application.Current.MainPage, "微信确认订单成功", "支付成功", Plugin.Toasts.ToastNotificationType.Success);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        errStr = e.GetAllMsg();
                        errStr = errStr;
                        NotifyOfPropertyChange(() => errStr);
                        NotifyOfPropertyChange(() => IsErr);
                    }
                }
                else if (PayType.Key == 1)
                {
                    // A failed balance fetch is handled the same way as an insufficient balance,
                    // so the balance branch is refused in both cases.
                    if (!string.IsNullOrEmpty(rData.Item1) || TotalDPrice > PlatBalance)
                    {
                        errStr = string.Format("您当前余额{0}不足,请重试下或选择其他支付方式", PlatBalance);
                        NotifyOfPropertyChange(() => errStr);
                        NotifyOfPropertyChange(() => IsErr);
                        IsBusy = false;
                        return;
                    }
                    // Balance payment needs no wallet, so a locally built id from CreateMyId
                    // serves as DMId.
                    SendOrder.DMId = CreateMyId();
                    var payData = await api.Do<string>("api/Senders/PayDPrice", false, SendOrder);
                    if (string.IsNullOrEmpty(payData.Item1))
                    {
                        MessagingCenter.Send<RequestDPriceViewModel, Service.Entity.Order>(this, Refresh_MESSAGE_KEY, SendOrder);
                        GoCancelCmd.Execute(null);
                    }
                    else
                    {
                        errStr = payData.Item1;
                        NotifyOfPropertyChange(() => errStr);
                        NotifyOfPropertyChange(() => IsErr);
                    }
                }
                else if (PayType.Key == 2)
                {
                    App.CurApp.OrderId = "";
                    SendOrder.DMId = CreateMyId();
                    // The id and total are captured before the await so the Alipay call uses the
                    // values that were registered with the server.
                    string DMId = SendOrder.DMId;
                    var totalDPrice = TotalDPrice;
                    var payData = await api.Do<string>("api/Senders/PayDPrice", false, SendOrder);
                    if (!string.IsNullOrEmpty(payData.Item1))
                    {
                        errStr = payData.Item1;
                        NotifyOfPropertyChange(() => errStr);
                        NotifyOfPropertyChange(() => IsErr);
                    }
                    else
                    {
                        // The result arrives later through OnAliPayResult, which finishes or
                        // reports the payment.
                        Xamarin.Forms.DependencyService.Get<TalroVia.Services.AliPayUtil>().DoAlipayPay("拜托送" + SendOrder.OrderNO + "补差价", (double)(totalDPrice), DMId, OnAliPayResult);
                    }
                }
            }
        }
        /// <summary>
        /// Predicate for OnActivate: picks the choice whose key equals the order's stored pay type.
        /// </summary>
        private bool MatchesOrderPayType(KeyValuePair<int, string> o)
        {
            return o.Key == SendOrder.PayType;
        }
        /// <summary>
        /// Subscribers to this key receive the updated order after a successful request or payment.
        /// </summary>
        public static string Refresh_MESSAGE_KEY = "REFRESH_EXPRESS";

        protected override void OnActivate()
        {
            DependencyService.Get<Services.IDataCollect>().OnPageStart("RequestDPriceView");
            // One instance serves every order, so the user's token and the order's pay type are
            // taken afresh each time the popup opens.
            api = new AppClient.ApiBase(App.CurApp.baseUrl, App.CurApp.Token);
            // When no key matches, FirstOrDefault yields a pair with key 0 and a null name, so
            // PayDPrice takes the WeChat branch.
            PayType = PayTypes.FirstOrDefault(MatchesOrderPayType);
            // The popup is bound before it is activated, so the bound page must hear of the choice.
            NotifyOfPropertyChange(() => PayType);
            NotifyOfPropertyChange(() => IsLocal);
            // The balance load is started without waiting for it; PlatBalance notifies the page
            // when it arrives.
            LoadPlatBalance();
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            // Pairs with the OnPageStart call in OnActivate under the same page name.
            DependencyService.Get<Services.IDataCollect>().OnPageEnd("RequestDPriceView");
            base.OnDeactivate(close);
        }
    }
}
