/*
 * Registers a new account in three user-driven steps: load a captcha image tied to a per-instance
 * key, ask for an SMS code with the phone number and captcha text, then submit the phone, code and
 * passwords. The captcha key is fixed for the life of the view model, while ChangeVCode only
 * changes the image address. After a successful SMS request, a one-second timer counts leftSeconds
 * down from 60, keeping GetCodeText and CanGetCode current. CanRegist is recomputed whenever an
 * input or IsBusy changes. A successful registration sends RegOk with the phone number and goes
 * back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AppClient;
using Caliburn.Micro.Xamarin.Forms;
using Plugin.Toasts;
using TalroVia.Service.Entity;
using TalroVia.Services;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 用户注册: picture captcha, SMS code with a 60 s resend countdown, then the account.
    /// </summary>
    [Regist(InstanceMode.PerRequest)]
    public class RegistViewModel : BaseVM
    {
        public override string Title => "用户注册";

        /// <summary>
        /// Ties the captcha picture to the code typed for it; the server keeps one code per key.
        /// </summary>
        readonly string vcodeKey = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Each input setter raises only CanRegist, so the inputs themselves are not re-announced
        /// to the view.
        /// </summary>
        string _phone, _code, _pwd, _confirmPwd, _picCode;
        bool _isAccept;
        /// <summary>
        /// Seconds until another SMS code may be requested; 0 or less enables the request button.
        /// </summary>
        int leftSeconds;

        public string Phone { get { return _phone; } set { _phone = value; NotifyOfPropertyChange(() => CanRegist); } }
        public string PicCode { get { return _picCode; } set { _picCode = value; NotifyOfPropertyChange(() => CanRegist); } }
        public string Code { get { return _code; } set { _code = value; NotifyOfPropertyChange(() => CanRegist); } }
        public string Pwd { get { return _pwd; } set { _pwd = value; NotifyOfPropertyChange(() => CanRegist); } }
        public string ConfirmPwd { get { return _confirmPwd; } set { _confirmPwd = value; NotifyOfPropertyChange(() => CanRegist); } }
        public string ReferralCode { get; set; }
        public bool IsAccept { get { return _isAccept; } set { _isAccept = value; NotifyOfPropertyChange(() => CanRegist); } }

        public string ValidateCodeUrl { get; private set; }

        public string GetCodeText => leftSeconds > 0 ? $"{leftSeconds}秒后重发" : "获取验证码";

        public bool CanGetCode => leftSeconds <= 0;

        public bool CanRegist
        {
            get
            {
                // All text inputs except ReferralCode must be non-blank, both passwords must match
                // exactly and no request may be running. ReferralCode is optional.
                return IsAccept && !string.IsNullOrWhiteSpace(Phone) && !string.IsNullOrWhiteSpace(PicCode)
                    && !string.IsNullOrWhiteSpace(Code) && !string.IsNullOrWhiteSpace(Pwd)
                    && Pwd == ConfirmPwd && !IsBusy;
            }
        }

        /// <summary>
        /// Overridden so that starting or ending a request also re-evaluates CanRegist.
        /// </summary>
        public override bool IsBusy
        {
            get { return base.IsBusy; }
            set
            {
                base.IsBusy = value;
                NotifyOfPropertyChange(() => CanRegist);
            }
        }

        public ICommand ChangeVCodeCmd { get; }
        public ICommand GetCodeCmd { get; }
        public ICommand GoH5Cmd { get; }
        public ICommand RegistCmd { get; }

        public RegistViewModel(INavigationService ns)
        {
            NS = ns;
            // The first captcha address is set in the constructor, so the image loads with the
            // page.
            ChangeVCode();
            ChangeVCodeCmd = new Command(ChangeVCode);
            GoH5Cmd = new Command(async () =>
            {
                var p = new Dictionary<string, object>();
                p.Add("Model", new BaseDto() { Name = "注册条款", Id = "http://www.shop.example/App/Agreement" });
                await NS.NavigateToViewModelAsync<H5_CmsViewModel>(p, true);
            });
            GetCodeCmd = new Command(async () =>
            {
                if (string.IsNullOrWhiteSpace(Phone) || string.IsNullOrWhiteSpace(PicCode))
                {
                    await UIHelper.ShowToast(Application.Current.MainPage, "请先填写手机号和图片验证码", "缺少输入数据", ToastNotificationType.Warning);
                    return;
                }
                try
                {
                    // Phone and picture code are trimmed and URL-escaped, and the key pairs the
                    // picture code with the image the server drew.
                    var tok = await new ApiBase(App.CurApp.baseUrl, "").Do<string>(
                        $"api/Account/SendCode?phone={Uri.EscapeDataString(Phone.Trim())}&key={vcodeKey}&picCode={Uri.EscapeDataString(PicCode.Trim())}");
                    if (!string.IsNullOrEmpty(tok.Item1))
                    {
                        // A rejected request loads a new captcha, so the next try needs the newly
                        // drawn code.
                        ChangeVCode();
                        await UIHelper.ShowToast(Application.Current.MainPage, tok.Item1, "获取验证码失败", ToastNotificationType.Warning);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    await UIHelper.ShowToast(Application.Current.MainPage, ex.GetAllMsg(), "获取验证码失败", ToastNotificationType.Warning);
                    return;
                }
                // A new code may be asked for once a minute.
                leftSeconds = 60;
                NotifyCountDown();
                // The timer repeats while its callback returns true. It stops on the tick that
                // brings leftSeconds to 0, 60 ticks after the start.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    leftSeconds--;
                    NotifyCountDown();
                    return leftSeconds > 0;
                });
            });
            RegistCmd = new Command(async () =>
            {
                // Setting IsBusy first turns CanRegist false while the request runs.
                IsBusy = true;
                try
                {
                    var info = new RegistInfo()
                    {
                        Phone = Phone.Trim(),
                        Code = Code.Trim(),
                        Pwd = Pwd,
                        ConfirmPwd = ConfirmPwd,
                        DeviceID = DependencyService.Get<IDevice>()?.GetDeviceID(),
                    };
                    // ReferralCode goes in the query string, escaped and empty when unset; the
                    // other fields go in the request body.
                    var tok = await new ApiBase(App.CurApp.baseUrl, "").Do<string>(
                        $"api/Account/Regist?referralCode={Uri.EscapeDataString(ReferralCode ?? "")}", false, info);
                    if (string.IsNullOrEmpty(tok.Item1))
                    {
                        // This toast overload takes no page, and it is not awaited.
                        UIHelper.ShowToast("请用新账号登录", "注册成功", ToastNotificationType.Success);
                        // The login page fills in the new user name from this message.
                        MessagingCenter.Send<RegistViewModel, string>(this, "RegOk", info.Phone);
                        await NS.GoBackAsync();
                    }
                    else
                    {
                        await UIHelper.ShowToast(Application.Current.MainPage, tok.Item1, "注册失败", ToastNotificationType.Warning);
                    }
                }
                catch (Exception ex)
                {
                    await UIHelper.ShowToast(Application.Current.MainPage, ex.GetAllMsg(), "注册失败", ToastNotificationType.Warning);
                }
                // Reached after both success and failure, since every exception is caught above.
                IsBusy = false;
            });
        }

        /// <summary>
        /// A new address makes the image reload; the server draws a new code for the same key.
        /// </summary>
        void ChangeVCode()
        {
            // The tick value makes each address unique, so the image is fetched again rather than
            // reused.
            ValidateCodeUrl = $"{App.CurApp.baseUrl}/api/Account/ValidateCode?key={vcodeKey}&t={DateTime.Now.Ticks}";
            NotifyOfPropertyChange(() => ValidateCodeUrl);
        }

        void NotifyCountDown()
        {
            NotifyOfPropertyChange(() => GetCodeText);
            NotifyOfPropertyChange(() => CanGetCode);
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("RegistView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("RegistView");
            base.OnDeactivate(close);
        }
    }
}
