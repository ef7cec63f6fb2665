/*
 * Drives the room booking screen: it holds a quantity, start date, payment method and optional
 * points deduction, derives the payable amount from the model's rental, and on the next-step
 * command creates or resubmits a land order and pays by WeChat, account balance or Alipay. Derived
 * values (BaseAmount, ShareMoney, ScoreMoney, Amount, CanPay) are computed on each read, so
 * setters raise change notifications for every value that depends on them. GoNextStep refreshes
 * account values, fills the model, then branches on PayType.Key; the WeChat and Alipay branches
 * confirm payment by polling the server through UIPrePayIsOK and GetPrePayIsOK. On success each
 * branch resets the model, returns to the root page and opens MyLandsViewModel. OnActivate and
 * OnDeactivate add and remove the WeChat id hook and the share-rate message subscription as a
 * pair.
 */
using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using Newtonsoft.Json;
using TalroVia.Models;
using TalroVia.Utils;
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
    /// <summary>
    /// 预订房间界面
    /// </summary>
    [Regist(InstanceMode.PreRequest)]
    public class RentLandViewModel : BaseVM<FarmLand>
    {
        //
        // 是否阅读
        //
        private bool _CheckFlag;
        //
        // 是否阅读
        //
        public bool CheckFlag
        {
            get { return _CheckFlag; }
            set { _CheckFlag = value; NotifyOfPropertyChange(() => CheckFlag); }
        }

        public override string Title => "预订房间";
        //
        // 当前商品
        //
        public FarmLand Farm { get; set; }

        //
        // 当前订单号
        //
        public string CurPreId = null;

        /// <summary>
        /// Platform WeChat payment service resolved once per instance; OnActivate hooks CreateMyId
        /// into its GoMyId event and OnDeactivate removes it.
        /// </summary>
        private IWXPay wp;
        /// <summary>
        /// API client built from the base URL and token current at construction and reused by every
        /// request in this class except the one in GoShare.
        /// </summary>
        private ApiBase api;

        public RentLandViewModel(INavigationService ns)
        {
            NS = ns;
            wp = DependencyService.Get<IWXPay>();
            api = new ApiBase(App.CurApp.baseUrl, App.CurApp.Token);
            AddCmd = new Command(AddCount);
            MinusCmd = new Command(MinusCount);
            GoScoreUseTipCmd = new Command(HelpSearchAddressCmd);
            ShareRateCmd = new Command(GoShare);
            NextStepCmd = new Command(GoNextStep);
            // Keys 0, 1 and 2 are the values GoNextStep branches on; WeChat (0) is preselected.
            PayTypes = new Dictionary<int, string> { { 0, "微信支付" }, { 1, "余额支付" }, { 2, "支付宝支付" } };
            PayType = PayTypes.First();
            StartT = DateTime.Today;
            // Goes through the clamping setter, so BaseAmount and Amount are notified from the
            // start.
            Count = 1;
        }

        /// <summary>
        /// Clamps to 999 after incrementing; the Count setter enforces the same 1..999 range as
        /// well.
        /// </summary>
        private void AddCount()
        {
            Count++; if (Count > 999)
            {
                Count = 999;
            }
        }
        /// <summary>
        /// Never goes below 1, so BaseAmount is always at least one unit of Model.Rental.
        /// </summary>
        private void MinusCount()
        {
            Count--; if (Count < 1)
            {
                Count = 1;
            }

        }
        //
        // 增加数量
        //
        public ICommand AddCmd
        {
            get;
        }

        //
        // 减少数量
        //
        public ICommand MinusCmd
        {
            get;
        }

        async void GoShare()
        {
            // Account values are fetched only when either share text is missing; once both are
            // cached in App.CurApp the popup opens without a request.
            if (String.IsNullOrEmpty(App.CurApp.FarmShareTitle) || String.IsNullOrEmpty(App.CurApp.FarmShareDesc))
            {
                var api = new ApiBase(App.CurApp.baseUrl, App.CurApp.Token);
                var tMsg = await api.Do<IEnumerable<string>>($"api/Account/GetMyValues", true);
                // The reply must carry no error text and at least 17 entries; index 2 is parsed as
                // points, index 1 as balance, 15 and 16 as share title and description.
                if (String.IsNullOrEmpty(tMsg.Item1) && tMsg.Item2.Count() >= 17)
                {
                    var objs = tMsg.Item2.ToList();
                    PlatScore = int.Parse(objs[2]);
                    PlatBalance = double.Parse(objs[1]);
                    App.CurApp.FarmShareTitle = objs[15];
                    App.CurApp.FarmShareDesc = objs[16];
                }
            }
            var s = this.Farm.Thumbnail;
            // Passes both Farm and the current Model to the share popup and does not wait for it
            // to close.
            PopupHelper.PopupAsync(new GoodsShareViewModel(this.Farm, this.Model));
        }

        //
        // 搜索地址
        //
        public ICommand SearchAddressCmd
        {
            get;
        }
        //
        // 查看积分抵扣金额说明
        //
        void HelpSearchAddressCmd()
        {
            // Shows the points deduction explanation as a popup without waiting for it.
            PopupHelper.PopupAsync(new ScoreUseTipViewModel());
        }
        public ICommand GoScoreUseTipCmd
        {
            get;
        }

        //
        // 分享获取优惠券
        //
        public ICommand ShareRateCmd
        {
            get;
        }

        //
        // 发布物品须知
        //
        public ICommand ShowH5GoodsNoticCmd
        {
            get;
        }

        private double _platBalance = 0;
        //
        // 帐户余额
        //
        public double PlatBalance
        {
            get { return _platBalance; }
            set { _platBalance = value; NotifyOfPropertyChange(() => PlatBalance); }
        }

        private int _platScore = 0;
        //
        // 积分
        //
        public int PlatScore
        {
            get { return _platScore; }
            set
            {
                _platScore = value;

                NotifyOfPropertyChange(() => PlatScore);
                NotifyOfPropertyChange(() => CanUseScore);
                // When points drop below 100 or the base amount is 2 or less, UseScore is forced
                // off, whose setter then renotifies Amount and CanPay.
                if (!CanUseScore)
                {
                    UseScore = false;
                }
                NotifyOfPropertyChange(() => CanNotUseScore);
            }
        }

        private int _useCount = 0;
        //
        // 使用积分数量
        //
        public int UseCount
        {
            get { return _useCount; }
            set
            {
                _useCount = value;
                // LeftCount, ScoreMoney and Amount are all computed from UseCount on read, so each
                // needs its own notification.
                NotifyOfPropertyChange(() => UseCount);
                NotifyOfPropertyChange(() => LeftCount);
                NotifyOfPropertyChange(() => ScoreMoney);
                NotifyOfPropertyChange(() => Amount);
            }
        }

        //
        // 使用积分的抵扣金额
        //
        public double ScoreMoney { get { return -this.UseCount * App.CurApp.ScoreRate; } }

        /// <summary>
        /// Points left after the deduction; PlatScore 950 with UseCount 900 reads 50.
        /// </summary>
        public int LeftCount
        {
            get
            {
                return PlatScore - UseCount;
            }
        }
        private bool _useScore = false;
        // 是否使用积分
        public bool UseScore
        {
            get
            {
                return _useScore;
            }
            set
            {
                _useScore = value;
                NotifyOfPropertyChange(() => UseScore);
                // Turning UseScore off leaves UseCount at its last value; Amount ignores it
                // because the ScoreMoney term is added only while UseScore is true.
                if (UseScore)
                {
                    // Default deduction is capped at half the base amount, at 100 points per unit
                    // and in whole hundreds. Example: BaseAmount 37 gives Math.Floor(18.5) = 18,
                    // times 100 = 1800; with PlatScore 950 the else branch uses 950 - 50 = 900.
                    // The floor is taken before multiplying, so tscore is already a multiple of
                    // 100 and the next line leaves it unchanged.
                    var tscore = (int)Math.Floor(this.BaseAmount / 2) * 100;
                    tscore -= tscore % 100;
                    if (tscore < this.PlatScore)
                    {
                        UseCount = tscore;
                    }
                    else
                    {
                        UseCount = PlatScore - this.PlatScore % 100;
                    }
                }
                // Notified after UseCount may have changed, since both Amount and CanPay depend on
                // UseScore.
                NotifyOfPropertyChange(() => Amount);
                NotifyOfPropertyChange(() => CanPay);
            }
        }

        // 是否可以使用积分
        public bool CanUseScore { get { return PlatScore >= 100 && this.BaseAmount > 2; } }
        // 是否不可以使用积分
        public bool CanNotUseScore { get { return !CanUseScore; } }


        /// <summary>
        /// Rental per unit times Count; Rental 120 with Count 3 gives 360.
        /// </summary>
        public double BaseAmount { get { return Model.Rental * Count; } }
        #region model的属性
        public double Amount
        {
            get
            {
                // Reading Amount clears CurPreId as a side effect, so any binding refresh or the
                // read in GoNextStep discards the stored prepay id.
                CurPreId = null;
                // ShareMoney and ScoreMoney are zero or negative, so they lower the total;
                // BaseAmount 360 with ShareMoney -18 and UseScore off gives 342.
                return BaseAmount + ShareMoney + (UseScore ? this.ScoreMoney : 0);
            }
        }

        public int TipMargin
        {
            get
            {
                // Checked on every read: 7 on iOS, 0 on other platforms.
                if (Device.OS == TargetPlatform.iOS)
                    return 7;
                return 0;
            }
        }
        #endregion
        #region 支付方式
        public Dictionary<int, string> PayTypes { get; set; }
        /// <summary>
        /// Setting it raises no notification; GoNextStep reads it only at submit time.
        /// </summary>
        public KeyValuePair<int, string> PayType { get; set; }

        #endregion
        // 是否可以支付
        public bool CanPay { get { return Amount > 0; } }

        /// <summary>
        /// On success the reply body is parsed as JSON and its Id copied into Model.Id, so a later
        /// submit goes to a resubmit endpoint instead of api/LandOrder/Add. On failure only a toast
        /// is shown and Model.Id is left unchanged.
        /// </summary>
        private async Task NewOrderCb(Tuple<string, string> tok)
        {
            if (String.IsNullOrEmpty(tok.Item1))
            {
                var jobj = (dynamic)JsonConvert.DeserializeObject(tok.Item2);
                if (jobj != null)
                {
                    Model.Id = jobj["Id"].ToString();
                }
            }
            else
            {
                await UIHelper.ShowToast(Application.Current.MainPage, $"{tok.Item1}\r\n请确认后再试", "下单失败", Plugin.Toasts.ToastNotificationType.Error);
            }
        }
        /// <summary>
        /// Balance payment path. A model without Id gets a fresh MId and is added; one with an Id
        /// is resubmitted through ReGoMyCartPay. The returned string holds only exception text; an
        /// error reported by the API is shown as a toast while the method returns an empty string.
        /// </summary>
        private async Task<string> GoDirectOrder()
        {
            var errStr = "";
            try
            {
                Tuple<string, string> tokX;
                if (String.IsNullOrEmpty(this.Model.Id))
                {
                    Model.MId = CreateMyId();
                    var tok = await api.Do<string>("api/LandOrder/Add", false, this.Model);
                    await NewOrderCb(tok);
                    tokX = tok;
                }
                else
                {
                    var tok = await api.Do<string>("api/LandOrder/ReGoMyCartPay", false, Model);
                    tokX = tok;
                    if (!String.IsNullOrEmpty(tokX.Item1))
                    {
                        await UIHelper.ShowToast(Application.Current.MainPage, $"{tokX.Item1},请联网后重试", "支付失败", Plugin.Toasts.ToastNotificationType.Error);
                    }
                }
                // Success runs in a fixed order: reset Model to a new FarmLand, toast, back to
                // root, set GotoFlag to 4, call LoginGoto, then push MyLandsViewModel.
                if (String.IsNullOrEmpty(tokX.Item1))
                {
                    this.Model = new FarmLand();
                    await UIHelper.ShowToast(App.Current.MainPage, $"下达订单成功", "支付成功", Plugin.Toasts.ToastNotificationType.Success);
                    await NS.GoBackToRootAsync(true);
                    App.CurApp.GotoFlag = 4;
                    IoC.Get<RootViewModel>().LoginGoto();
                    await NS.NavigateToViewModelAsync<MyLandsViewModel>(null, true);
                }
            }
            catch (Exception ex)
            {
                errStr = ex.GetAllMsg();
                await UIHelper.ShowToast(Application.Current.MainPage, $"{errStr},请联网后重试", "下单失败", Plugin.Toasts.ToastNotificationType.Error);
            }
            return errStr;
        }

        /// <summary>
        /// Joins "R", the hour stamp yyMMddHH and two zero-padded numbers from 0 to 999, giving 15
        /// characters; two ids made in the same hour match only if both random parts match.
        /// </summary>
        private string CreateMyId()
        {
            var rad = new Random();
            var xr = "R" + DateTime.Now.ToString("yyMMddHH") + rad.Next(1000).ToString("D3") + rad.Next(1000).ToString("D3");
            return xr;
        }
        /// <summary>
        /// Polls the server only while alipayCode is still 0; if it is nonzero before or after
        /// polling, the fixed cancel text is returned, and the Alipay callback shows that text as
        /// an error toast.
        /// </summary>
        private async Task<string> GoAliPay(string ipayPreId)
        {
            var errStr = "";
            if (App.CurApp.alipayCode == 0)
            {
                errStr = await UIPrePayIsOK(ipayPreId, false);
                if (App.CurApp.alipayCode != 0)
                {
                    errStr = "用户取消及其他";
                }
            }
            else
            {
                errStr = "用户取消及其他";
            }
            return errStr;
        }
        /// <summary>
        /// Returns PayGo's error after a toast, or the poll result; a nonzero wxpayCode before or
        /// after polling yields the fixed cancel text, which GoNextStep recognises and passes over
        /// without a toast.
        /// </summary>
        private async Task<string> GoWeiXinPay(string ipayPreId)
        {
            var errStr = await wp.PayGo(ipayPreId);
            if (!String.IsNullOrEmpty(errStr))
            {
                await UIHelper.ShowToast(App.Current.MainPage, $"{errStr},请联网后重试", "微信支付失败", Plugin.Toasts.ToastNotificationType.Error);
            }
            else if (App.CurApp.wxpayCode == 0)
            {
                errStr = await UIPrePayIsOK(ipayPreId, true);
                if (App.CurApp.wxpayCode != 0)
                {
                    errStr = "用户取消及其他";
                }
            }
            else
            {
                errStr = "用户取消及其他";
            }
            return errStr;
        }
        /// <summary>
        /// With an empty id, returns null, which callers read as success through
        /// String.IsNullOrEmpty. Otherwise sets IsBusy while TaskHelper.RunNTime repeats
        /// GetPrePayIsOK, run synchronously inside the delegate, with an accept test of an empty
        /// result and the arguments 5 and 6000.
        /// </summary>
        private async Task<string> UIPrePayIsOK(string ipayPreId, bool isWeChatPay = true)
        {
            string errStr = null;
            if (!String.IsNullOrEmpty(ipayPreId))
            {
                IsBusy = true;
                errStr = await TaskHelper.RunNTime<string>(() =>
                {
                    return AsyncHelper.RunSync<string>(async () =>
                    {
                        return await GetPrePayIsOK(ipayPreId, isWeChatPay);
                    });
                }, (s) => { return string.IsNullOrEmpty(s); }, 5, 6000);
                IsBusy = false;
            }
            return errStr;
        }

        private async Task<string> GetPrePayIsOK(string ipayPreId, bool isWeChatPay = true)
        {
            var errStr = "";
            try
            {

                // The query runs only while App.CurApp.wxpayCode is 0, for either payment type;
                // otherwise the empty result stands as success.
                if (App.CurApp.wxpayCode == 0)
                {
                    // The format string has no placeholders, so the '2' argument leaves the path
                    // as written; the prepay id is sent as the OId query value.
                    var tok = await api.Do<string>($"{string.Format(isWeChatPay ? "api/LandOrder/PayQuery" : "api/LandOrder/AliPayQuery", '2')}?OId={ipayPreId}", true, null);
                    // The reply is passed through ToAz_09, lowercased and trimmed; anything other
                    // than "true" becomes an error quoting the reply and its error text.
                    if (tok.Item2.ToAz_09(@"\W").ToLower().Trim() != "true")
                    {
                        errStr = $"请检查网络或稍后重试,详情：{tok.Item2}-{tok.Item1}";
                    }
                }
            }
            catch (Exception ex)
            {
                // Exception text is non-empty, so it fails RunNTime's accept test like any other
                // failed query.
                errStr = ex.GetAllMsg();
            }
            return errStr;
        }

        public static string Refresh_ShareRate = "REFRESH_SHARERATE";
        /// <summary>
        /// Share values read App.CurApp directly, so a message from PleaseSendViewModel only needs
        /// to trigger notifications.
        /// </summary>
        void OnShareRateRefreshed(PleaseSendViewModel s, string p)
        {
            NotifyOfPropertyChange(() => LeftShareCount);
            NotifyOfPropertyChange(() => ShareRate);
            NotifyOfPropertyChange(() => ShareMoney);
            NotifyOfPropertyChange(() => Amount);
        }

        /// <summary>
        /// Counts the share channels whose flag is not yet set, from 0 to 3.
        /// </summary>
        public int LeftShareCount
        {
            get
            {
                int rt = 0;
                if (!App.CurApp.WXShareFlag)
                {
                    rt++;
                }
                if (!App.CurApp.QQShareFlag)
                {
                    rt++;
                }
                if (!App.CurApp.WeiBoShareFlag)
                {
                    rt++;
                }
                return rt;
            }
        }

        //
        // 分享获取优惠券比例%
        //
        public int ShareRate
        {
            get
            {
                return App.CurApp.ShareRate;
            }
        }
        //
        // 分享获取优惠券
        //
        public double ShareMoney
        {
            get
            {
                // Negative discount rounded to two places; ShareRate 5 and BaseAmount 360 give
                // -18.00.
                return -Math.Round(App.CurApp.ShareRate * this.BaseAmount / 100, 2);
            }
        }

        public string TimeUnit
        {
            get
            {
                // ManageType 0 means days and any other value months, the same split GoNextStep
                // uses for EndT.
                if (Model.ManageType == 0)
                    return "入住天数";
                else return "入住月数";
            }
        }
        public ICommand NextStepCmd
        {
            get;
        }
        /// <summary>
        /// Only the date part is used, since GoNextStep fixes check-in at 14:00; setting it raises
        /// no notification.
        /// </summary>
        public DateTime StartT { get; set; }

        private int _count = 0;
        // 数量
        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                // Clamps to 1..999 on every set, so out-of-range values from bindings are
                // corrected before the notifications go out.
                if (_count < 1) { _count = 1; }
                if (_count > 999) { _count = 999; }
                NotifyOfPropertyChange(() => Count);
                NotifyOfPropertyChange(() => BaseAmount);
                NotifyOfPropertyChange(() => Amount);
            }
        }

        async void GoNextStep()
        {
            // Refreshes points and balance first; the balance branch reuses tMsg and rejects
            // payment when this fetch failed.
            var tMsg = await api.Do<IEnumerable<string>>($"api/Account/GetMyValues", true);
            if (String.IsNullOrEmpty(tMsg.Item1) && tMsg.Item2.Count() >= 17)
            {
                var objs = tMsg.Item2.ToList();
                PlatScore = int.Parse(objs[2]);
                PlatBalance = double.Parse(objs[1]);
                App.CurApp.FarmShareTitle = objs[15];
                App.CurApp.FarmShareDesc = objs[16];
            }
            // Both codes are reset so the polling helpers start from 0 for this attempt.
            App.CurApp.wxpayCode = 0;
            App.CurApp.alipayCode = 0;
            // Reading Amount clears CurPreId, so the WeChat branch below always requests a new
            // prepay id.
            Model.Price = this.Amount;
            // Check-in is the chosen date at 14:00, so today is accepted only before 14:00 and
            // earlier dates never.
            Model.StartT = Convert.ToDateTime(this.StartT.ToString("yyyy-MM-dd") + " 14:00:00");
            if (Model.StartT <= DateTime.Now)
            {
                // Not awaited; the method returns right after showing the toast.
                UIHelper.ShowToast("开始时间不能小于当前时间", "错误提示", Plugin.Toasts.ToastNotificationType.Error);
                return;
            }
            // A zero or negative price, e.g. when discounts cover the whole base amount, stops
            // here with a toast.
            if (Model.Price <= 0)
            {
                await UIHelper.ShowToast(Application.Current.MainPage, "金额无效,请确认后再试！", "缺少输入数据", Plugin.Toasts.ToastNotificationType.Error);
            }
            else
            {
                var errStr = "";
                // Price2 holds the same value; the Alipay branch charges Price2.
                Model.Price2 = Model.Price;
                Model.PayType = PayType.Key;
                Model.Qty = Count;
                // Check-out is 12:00 on the day Count days or months after StartT; Count 3 with
                // ManageType 0 ends three days later at noon.
                if (Model.ManageType == 0)
                {
                    Model.EndT = Convert.ToDateTime(this.StartT.AddDays(Count).ToString("yyyy-MM-dd") + " 12:00:00");
                }
                else
                {
                    Model.EndT = Convert.ToDateTime(this.StartT.AddMonths(Count).ToString("yyyy-MM-dd") + " 12:00:00");
                }
                // Score is written only when points are used; otherwise Model.Score keeps its
                // previous value.
                if (UseScore)
                {
                    Model.Score = UseCount;
                }
                Model.ShareRate = App.CurApp.ShareRate;
                IDictionary<string, string> hs = new Dictionary<string, string>();
                hs.Add("type", PayType.Value);
                // Reports the chosen payment name to the data collection service before any
                // payment starts.
                DependencyService.Get<IDataCollect>().OnEvent("pay_type", hs);
                if (PayType.Key == 0)
                {
                    //微信支付
                    App.CurApp.OrderId = "";
                    // The id is saved before wp.Pay and restored afterwards, so the
                    // add-or-resubmit choice below uses the id the order had before payment
                    // started.
                    var sOldId = Model.Id;
                    if (String.IsNullOrEmpty(CurPreId))
                    {
                        // Amount in hundredths, truncated by the cast: Price 342.567 gives 34256.
                        var fee = (int)(Model.Price * 100);
                        CurPreId = await wp.Pay(this, $"预订 {Model.Name} {Model.Qty}{(Model.ManageType == 1 ? "个月" : "天")}", $"{fee}");
                        Model.Id = "";
                    }
                    Model.Id = sOldId;
                    if (String.IsNullOrEmpty(CurPreId))
                    {
                        await UIHelper.ShowToast(App.Current.MainPage, $"发起微信预支付出错啦,请联网后重试", "发起微信失败", Plugin.Toasts.ToastNotificationType.Error);
                    }
                    else
                    {
                        // OId holds the prepay id and MId the service's own order id, which is
                        // also copied to App.CurApp.OrderId.
                        Model.OId = CurPreId;
                        Model.MId = wp.MyOrderId;
                        App.CurApp.OrderId = wp.MyOrderId;
                        try
                        {
                            // New orders go to api/LandOrder/Add and existing ones to
                            // ReGoWeiXinPay; payment starts only when that call reports no error.
                            if (String.IsNullOrEmpty(this.Model.Id))
                            {
                                var tok = await api.Do<string>("api/LandOrder/Add", false, this.Model);
                                errStr = tok.Item1;
                                await NewOrderCb(tok);
                            }
                            else
                            {
                                var tok = await api.Do<string>("api/LandOrder/ReGoWeiXinPay", false, Model);
                                errStr = tok.Item1;
                                if (!String.IsNullOrEmpty(errStr))
                                {
                                    await UIHelper.ShowToast(Application.Current.MainPage, $"{errStr},请联网后重试", "支付失败", Plugin.Toasts.ToastNotificationType.Error);
                                }
                            }
                            if (String.IsNullOrEmpty(errStr))
                            {
                                errStr = await GoWeiXinPay(CurPreId);
                                if (!String.IsNullOrEmpty(errStr))
                                {
                                    // The fixed cancel text from GoWeiXinPay is passed over
                                    // silently; any other error is shown.
                                    if (errStr == "用户取消及其他")
                                    { }
                                    else
                                    {
                                        await UIHelper.ShowToast(App.Current.MainPage, errStr, "支付失败", Plugin.Toasts.ToastNotificationType.Error);
                                    }
                                }
                                else
                                {
                                    // Clearing CurPreId and the model after success makes the next
                                    // booking start fresh.
                                    CurPreId = null;
                                    this.Model = new FarmLand();
                                    await UIHelper.ShowToast(App.Current.MainPage, $"微信确认订单成功", "支付成功", Plugin.Toasts.ToastNotificationType.Success);
                                    await NS.GoBackToRootAsync(true);
                                    App.CurApp.GotoFlag = 4;
                                    IoC.Get<RootViewModel>().LoginGoto();
                                    await NS.NavigateToViewModelAsync<MyLandsViewModel>(null, true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errStr = ex.GetAllMsg();
                            await UIHelper.ShowToast(Application.Current.MainPage, $"{errStr},请联网后重试", "下单失败", Plugin.Toasts.ToastNotificationType.Error);
                        }
                    }
                }
                else if (PayType.Key == 1)
                {
                    // Rejects when the account fetch at the start failed or the price exceeds the
                    // fetched balance.
                    if (!String.IsNullOrEmpty(tMsg.Item1) || Model.Price > PlatBalance)
                    {
                        await UIHelper.ShowToast(Application.Current.MainPage, $"您当前余额{PlatBalance}不足,请重试下或选择其他支付方式", "无效操作", Plugin.Toasts.ToastNotificationType.Error);
                        this.IsBusy = false;
                        return;
                    }
                    errStr = await this.GoDirectOrder();
                }
                else if (PayType.Key == 2)
                {
                    var totPrice = this.Model.Price;
                    App.CurApp.OrderId = "";
                    // The order is registered with the server before the Alipay SDK runs; a new
                    // order gets a generated MId, which is then sent as the trade number.
                    if (String.IsNullOrEmpty(this.Model.Id))
                    {
                        Model.MId = CreateMyId();
                        var tok = await api.Do<string>("api/LandOrder/Add", false, this.Model);
                        errStr = tok.Item1;
                        await NewOrderCb(tok);
                    }
                    else
                    {
                        var tok = await api.Do<string>("api/LandOrder/ReGoAliPay", false, Model);
                        errStr = tok.Item1;
                        if (!String.IsNullOrEmpty(errStr))
                        {
                            await UIHelper.ShowToast(Application.Current.MainPage, $"{errStr},请联网后重试", "支付失败", Plugin.Toasts.ToastNotificationType.Error);
                        }
                    }
                    if (String.IsNullOrEmpty(errStr))
                    {
                        var tfee = Model.MId;
                        // Charges Price2, set equal to Price above.
                        totPrice = this.Model.Price2;
                        // The rest of the Alipay flow runs inside the callback rather than after
                        // this call, and GoNextStep does not wait on it.
                        DependencyService.Get<AliPayUtil>().DoAlipayPay($"预订 {Model.Name} {Model.Qty}{(Model.ManageType == 1 ? "个月" : "天")}", (double)totPrice, tfee, async (result, msg) =>
                        {
                            if (result)
                            {
                                // Confirmation polls with MId, the id given to the SDK, not a
                                // WeChat-style prepay id.
                                errStr = await GoAliPay(Model.MId);
                                if (!String.IsNullOrEmpty(errStr))
                                {
                                    await UIHelper.ShowToast(App.Current.MainPage, $"{errStr},请联网后重试", "支付失败", Plugin.Toasts.ToastNotificationType.Error);
                                }
                                else
                                {
                                    // Setting alipayCode to 1 after success means any later
                                    // GoAliPay in this attempt returns the cancel text.
                                    App.CurApp.alipayCode = 1;
                                    this.Model = new FarmLand();
                                    UIHelper.ShowToast("支付宝确认订单成功", "支付成功", Plugin.Toasts.ToastNotificationType.Success);
                                    await NS.GoBackToRootAsync(true);
                                    App.CurApp.GotoFlag = 4;
                                    IoC.Get<RootViewModel>().LoginGoto();
                                    await NS.NavigateToViewModelAsync<MyLandsViewModel>(null, true);
                                }
                            }
                            else
                            {
                                // A user cancel message is ignored; any other failure text is
                                // shown.
                                if (msg != "用户中途取消")
                                {
                                    errStr = msg;
                                    await UIHelper.ShowToast(App.Current.MainPage, errStr, "支付失败", Plugin.Toasts.ToastNotificationType.Error);
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Clears CurPreId, hooks CreateMyId, unsubscribes before subscribing so repeated
        /// activation registers only one handler, and loads account values on a background task so
        /// the page appears before the request returns; the property setters then raise
        /// notifications from that task.
        /// </summary>
        protected override void OnActivate()
        {
            CurPreId = null;
            wp.GoMyId += CreateMyId;
            MessagingCenter.Unsubscribe<PleaseSendViewModel, string>(this, PleaseSendViewModel.Refresh_ShareRate);
            MessagingCenter.Subscribe<PleaseSendViewModel, string>(this, PleaseSendViewModel.Refresh_ShareRate, OnShareRateRefreshed);
            Task.Run(async () =>
            {
                var tMsg = await api.Do<IEnumerable<string>>($"api/Account/GetMyValues", true);
                if (String.IsNullOrEmpty(tMsg.Item1) && tMsg.Item2.Count() >= 17)
                {
                    var objs = tMsg.Item2.ToList();
                    PlatScore = int.Parse(objs[2]);
                    PlatBalance = double.Parse(objs[1]);
                    App.CurApp.FarmShareTitle = objs[15];
                    App.CurApp.FarmShareDesc = objs[16];
                }
            });
            DependencyService.Get<IDataCollect>().OnPageStart("RentLandView");
            base.OnActivate();
        }
        /// <summary>
        /// Undoes OnActivate's subscription and hook; the -= must match the += or the WeChat
        /// service's event keeps a reference to this instance.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            MessagingCenter.Unsubscribe<ChoiceRegionViewModel, ChoicedRegion>(this, ChoiceRegionViewModel.AllRegSel_MESSAGE_KEY);
            MessagingCenter.Unsubscribe<PleaseSendViewModel, string>(this, PleaseSendViewModel.Refresh_ShareRate);
            DependencyService.Get<IDataCollect>().OnPageEnd("RentLandView");
            wp.GoMyId -= CreateMyId;
            base.OnDeactivate(close);
        }
    }
}
