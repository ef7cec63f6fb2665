using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient;
using Plugin.Toasts;
using TalroVia.Services;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// The money side of an order form, as RentLandViewModel has it: pay type, balance, points,
    /// share discount and the payment itself. Shared by the shop checkout and the parcel order.
    /// </summary>
    public abstract class PayOrderVM<T> : BaseVM<T> where T : new()
    {
        /// <summary>
        /// Keys as the server reads them: 0 WeChat, 1 account balance, 2 Alipay.
        /// </summary>
        public Dictionary<int, string> PayTypes { get; } = new Dictionary<int, string> { { 0, "微信支付" }, { 1, "余额支付" }, { 2, "支付宝支付" } };
        public KeyValuePair<int, string> PayType { get; set; }

        double _platBalance;
        public double PlatBalance
        {
            get { return _platBalance; }
            set { _platBalance = value; NotifyOfPropertyChange(() => PlatBalance); }
        }

        int _platScore;
        public int PlatScore
        {
            get { return _platScore; }
            set
            {
                _platScore = value;
                NotifyOfPropertyChange(() => PlatScore);
                if (!CanUseScore)
                    UseScore = false;
                NotifyAmounts();
            }
        }

        int _useCount;
        public int UseCount
        {
            get { return _useCount; }
            set { _useCount = value; NotifyAmounts(); }
        }

        public double ScoreMoney => -UseCount * App.CurApp.ScoreRate;

        public int LeftCount => PlatScore - UseCount;

        bool _useScore;
        /// <summary>
        /// Points pay at most half the goods amount, in whole hundreds of points.
        /// </summary>
        public bool UseScore
        {
            get { return _useScore; }
            set
            {
                _useScore = value;
                NotifyOfPropertyChange(() => UseScore);
                if (value)
                {
                    var tscore = (int)Math.Floor(BaseAmount / 2) * 100;
                    UseCount = tscore < PlatScore ? tscore : PlatScore - PlatScore % 100;
                }
                NotifyAmounts();
            }
        }

        public bool CanUseScore => PlatScore >= 100 && BaseAmount > 2;
        public bool CanNotUseScore => !CanUseScore;

        public int TipMargin => Device.OS == TargetPlatform.iOS ? 7 : 0;

        /// <summary>
        /// The amount before discounts.
        /// </summary>
        public abstract double BaseAmount { get; }

        /// <summary>
        /// Charges added to BaseAmount that no discount applies to (delivery fee).
        /// </summary>
        protected virtual double OtherAmount => 0;

        public int ShareRate => App.CurApp.ShareRate;
        public double ShareMoney => -Math.Round(App.CurApp.ShareRate * BaseAmount / 100, 2);
        public int LeftShareCount => new[] { App.CurApp.WXShareFlag, App.CurApp.QQShareFlag, App.CurApp.WeiBoShareFlag }.Count(f => !f);

        public double Amount => Math.Round(BaseAmount + OtherAmount + ShareMoney + (UseScore ? ScoreMoney : 0), 2);

        public bool CanPay => Amount > 0;

        public ICommand GoScoreUseTipCmd { get; }
        public ICommand ShareRateCmd { get; }
        public ICommand NextStepCmd { get; }

        protected PayOrderVM()
        {
            PayType = PayTypes.First();
            GoScoreUseTipCmd = new Command(() => PopupHelper.PopupAsync(new ScoreUseTipViewModel()));
            ShareRateCmd = new Command(() => PopupHelper.PopupAsync(CreateShareVM()));
            NextStepCmd = new Command(async () =>
            {
                IsBusy = true;
                try
                {
                    await NextStep();
                }
                catch (Exception ex)
                {
                    await UIHelper.ShowToast(Application.Current.MainPage, $"{ex.GetAllMsg()},请联网后重试", "下单失败", ToastNotificationType.Error);
                }
                IsBusy = false;
            });
            // A successful share raises the discount; App announces it under this key.
            MessagingCenter.Subscribe<PleaseSendViewModel, string>(this, PleaseSendViewModel.Refresh_ShareRate, (s, p) => NotifyAmounts());
        }

        protected abstract GoodsShareViewModel CreateShareVM();

        protected abstract Task NextStep();

        protected void NotifyAmounts()
        {
            NotifyOfPropertyChange(() => BaseAmount);
            NotifyOfPropertyChange(() => UseCount);
            NotifyOfPropertyChange(() => LeftCount);
            NotifyOfPropertyChange(() => ScoreMoney);
            NotifyOfPropertyChange(() => CanUseScore);
            NotifyOfPropertyChange(() => CanNotUseScore);
            NotifyOfPropertyChange(() => ShareRate);
            NotifyOfPropertyChange(() => ShareMoney);
            NotifyOfPropertyChange(() => LeftShareCount);
            NotifyOfPropertyChange(() => Amount);
            NotifyOfPropertyChange(() => CanPay);
        }

        /// <summary>
        /// Balance [1] and points [2] from GetMyValues; false when they could not be read.
        /// </summary>
        protected async Task<bool> LoadMyValues()
        {
            var tMsg = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<IEnumerable<string>>("api/Account/GetMyValues", true);
            if (!string.IsNullOrEmpty(tMsg.Item1) || tMsg.Item2 == null || tMsg.Item2.Count() < 3)
                return false;
            var objs = tMsg.Item2.ToList();
            PlatBalance = double.Parse(objs[1], System.Globalization.CultureInfo.InvariantCulture);
            PlatScore = int.Parse(objs[2]);
            return true;
        }

        /// <summary>
        /// Checks the form, then submits the order (submit gets the local pay id and the WeChat
        /// prepay id) and pays it. The balance is settled by the server when the order is
        /// submitted; WeChat and Alipay open the wallet and then ask queryRoot + "/PayQuery" or
        /// "/AliPayQuery" until the server confirms. Returns "" when paid, null when the user gave
        /// up in the wallet, else the error text.
        /// </summary>
        protected async Task<string> Pay(string title, string idPrefix, string queryRoot, Func<string, string, Task<Tuple<string, string>>> submit)
        {
            var loaded = await LoadMyValues();
            if (PayType.Key == 1 && (!loaded || Amount > PlatBalance))
                return $"您当前余额{PlatBalance}不足,请重试下或选择其他支付方式";
            App.CurApp.wxpayCode = 0;
            App.CurApp.alipayCode = 0;
            App.CurApp.OrderId = "";
            var amount = Amount;
            var mId = idPrefix + DateTime.Now.ToString("yyMMddHH") + new Random().Next(1000000).ToString("D6");
            var oId = "";
            var wp = DependencyService.Get<IWXPay>();
            if (PayType.Key == 0)
            {
                oId = await wp.Pay(this, title, $"{(int)Math.Round(amount * 100)}");
                if (string.IsNullOrEmpty(oId))
                    return "发起微信预支付出错啦,请联网后重试";
                mId = wp.MyOrderId;
                App.CurApp.OrderId = mId;
            }
            var tok = await submit(mId, oId);
            if (!string.IsNullOrEmpty(tok.Item1))
                return tok.Item1;
            if (PayType.Key == 1)
                return "";
            if (PayType.Key == 0)
            {
                var err = await wp.PayGo(oId);
                if (!string.IsNullOrEmpty(err))
                    return err;
                return App.CurApp.wxpayCode == 0 ? await QueryPaid($"{queryRoot}/PayQuery?OId={oId}") : null;
            }
            var done = new TaskCompletionSource<string>();
            DependencyService.Get<AliPayUtil>().DoAlipayPay(title, amount, mId, async (result, msg) =>
            {
                if (!result)
                    done.TrySetResult(msg == "用户中途取消" ? null : msg);
                else
                    done.TrySetResult(await QueryPaid($"{queryRoot}/AliPayQuery?OId={mId}"));
            });
            return await done.Task;
        }

        /// <summary>
        /// Up to 5 asks, 6 s apart; "" once the server answers true.
        /// </summary>
        async Task<string> QueryPaid(string url)
        {
            var errStr = "";
            for (var i = 0; i < 5; i++)
            {
                if (i > 0)
                    await Task.Delay(6000);
                var tok = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>(url, true, null);
                if ((tok.Item2 ?? "").ToAz_09(@"\W").ToLower().Trim() == "true")
                    return "";
                errStr = $"请检查网络或稍后重试,详情：{tok.Item2}-{tok.Item1}";
            }
            return errStr;
        }
    }
}
