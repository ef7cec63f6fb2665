/*
 * Backs the sign-in page: it keeps a user name and password, enables login only when both are
 * filled and no request is running, and requests a token through the account API. Password
 * recovery, registration and QQ, WeiXin and WeiBo sign-in run from commands built in the
 * constructor. The password path and the THIRDLOGIN_SUCCESS message both end in LoginSuccess,
 * which stores the token, finishes a pending account bind, saves app state, goes back and hands
 * control to App.LoginGoto. A THIRDLOGIN_BIND message puts the page into bind mode until the next
 * successful login.
 */
using AppClient;
using Caliburn.Micro.Xamarin.Forms;
using Plugin.Toasts;
using TalroVia.Service.Entity;
using TalroVia.Services;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{

    [Regist(InstanceMode.PerRequest)]
    public class LoginViewModel : BaseVM
    {
        /// <summary>
        /// LoginSuccess sends MESSAGE_KEY_LoginOut with the trimmed user name, and the constructor
        /// subscribes to the two THIRDLOGIN keys.
        /// </summary>
        public static string MESSAGE_KEY_LoginOut = "LoginOut";
        public static string MESSAGE_KEY_LoginGoto = "LoginGoto";
        public static string FARM_LoginGoto = "Farm_LoginGoto";
        public static string THIRDLOGIN_SUCCESS = "ThirdLogin_Success";
        public static string THIRDLOGIN_BIND = "ThirdLogin_Bind";
        public override string Title
        {
            get
            {
                return "用户登录";
            }
        }
        string _userName;
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                // CanLogin is computed from UserName, Password and IsBusy, so each setter raises
                // its change to refresh the login button's enabled state.
                NotifyOfPropertyChange(() => CanLogin);
            }
        }
        string _password;
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => CanLogin);
            }
        }
        public bool CanLogin
        {
            get
            {
                // Example: UserName "abc" with Password "  " gives false, because a
                // whitespace-only value counts as empty; a running request also gives false.
                return (string.IsNullOrWhiteSpace(UserName) == false)
                    && (string.IsNullOrWhiteSpace(Password) == false)
                    && (IsBusy == false);
            }
        }

        public ICommand LoginCmd { get; }
        public ICommand RegistCmd { get; }
        public ICommand ForgetPwdCmd { get; }
        public ICommand QQAuthCmd { get; }
        public ICommand WeChatAuthCmd { get; }
        public ICommand WeiBoAuthCmd { get; }

        /// <summary>
        /// Holds the third-party account data from the bind message; while it is non-null the page
        /// is in bind mode, which flips IsLogin, IsBind and BtnName and makes LoginSuccess bind the
        /// account before leaving.
        /// </summary>
        BaseDto BindInfo;

        public bool IsLogin
        {
            get
            {
                return BindInfo == null;
            }
        }

        public bool IsBind
        {
            get
            {
                return BindInfo != null;
            }
        }

        public string BtnName
        {
            get
            {
                if (BindInfo != null)
                {
                    return "绑定";
                }

                return "登录";
            }
        }

        public bool QQInstalled
        {
            get
            {
                // Each install check asks the globally shared IShare service on every read instead
                // of caching the answer.
                return DependencyService.Get<IShare>(DependencyFetchTarget.GlobalInstance).IsInstall("QQ");
            }
        }

        public bool WeXinInstalled
        {
            get
            {
                return DependencyService.Get<IShare>(DependencyFetchTarget.GlobalInstance).IsInstall("WeiXin");
            }
        }
        public bool WeiBoInstalled
        {
            get
            {
                return DependencyService.Get<IShare>(DependencyFetchTarget.GlobalInstance).IsInstall("WeiBo");
            }
        }

        public LoginViewModel(INavigationService ns)
        {
            //QQ登录
            QQAuthCmd = new Command(async () => {
                await ThirdPlatformLogin("QQ");
            });
            //微信登录
            WeChatAuthCmd = new Command(async () => {

                await ThirdPlatformLogin("WeiXin");
            });
            //微博登录
            WeiBoAuthCmd = new Command(async () => {
                await ThirdPlatformLogin("WeiBo");
            });
            // 登录
            LoginCmd = new Command(async () => { await Login(); });
            // 注册
            RegistCmd = new Command(async () => {
                await NS.NavigateToViewModelAsync<RegistViewModel>(null, true);
            });
            // 忘记密码
            ForgetPwdCmd = new Command(async () => {
                IsBusy = true;

                try
                {
                    if (string.IsNullOrEmpty(UserName) == true)
                    {
                        await UIHelper.ShowToast(Application.Current.MainPage, "请先填写手机号", "缺少输入数据", ToastNotificationType.Warning);
                    }
                    else
                    {
                        // Recovery sends the current UserName as the Id query value.
                        var tok = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>(string.Format("api/Account/FindPwd?Id={0}", UserName));
                        // An empty Item1 from Do is treated as success, and any text in it is
                        // treated as a failure message.
                        if (string.IsNullOrEmpty(tok.Item1) == true)
                        {
                            await UIHelper.ShowToast(Application.Current.MainPage, tok.Item1, $"密码已成功发送到您的手机", ToastNotificationType.Success);
                        }
                        else
                        {
                            await UIHelper.ShowToast(Application.Current.MainPage, tok.Item1, "找回密码失败", ToastNotificationType.Warning);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are caught so that execution always reaches the reset of IsBusy
                    // below.
                    await UIHelper.ShowToast(Application.Current.MainPage, ExceptionExt.GetAllMsg(ex), "找回密码失败", ToastNotificationType.Warning);
                }

                IsBusy = false;
            });

            NS = ns;
            // Removing this instance's earlier handler before subscribing leaves one handler per
            // key for this view model.
            MessagingCenter.Unsubscribe<RegistViewModel, string>(this, "RegOk");
            MessagingCenter.Subscribe<RegistViewModel, string>(this, "RegOk", (s, p) =>
            {
                // 注册完成自动输入用户名
                UserName = p;
                NotifyOfPropertyChange(() => UserName);
            });

            //消息中心-接收第三方登录信息
            MessagingCenter.Unsubscribe<LoginViewModel, BaseDto>(this, THIRDLOGIN_SUCCESS);
            MessagingCenter.Subscribe<LoginViewModel, BaseDto>(this, THIRDLOGIN_SUCCESS, async (s, p) =>
            {
                // The payload's Name is used as the user name and its Code as the token.
                await LoginSuccess(p.Name, p.Code);

            });
            //消息中心-接收第三方登录信息
            MessagingCenter.Unsubscribe<LoginViewModel, BaseDto>(this, THIRDLOGIN_BIND);
            MessagingCenter.Subscribe<LoginViewModel, BaseDto>(this, THIRDLOGIN_BIND, (s, p) =>
            {
                // Storing the payload enters bind mode; the three notifications update the
                // visibility and the button caption bound to these properties.
                this.BindInfo = p;

                NotifyOfPropertyChange(() => IsLogin);
                NotifyOfPropertyChange(() => IsBind);
                NotifyOfPropertyChange(() => BtnName);

            });
        }


        /// <summary>
        /// 第三方平台登录
        /// </summary>
        /// <param name="sType"></param>
        /// <returns></returns>
        public async Task ThirdPlatformLogin(string sType)
        {
            // Only the NotInstalled status is handled here; any other status leads to no further
            // action in this method.
            var loginType = DependencyService.Get<IShare>(DependencyFetchTarget.GlobalInstance).ThirdPlatformLogin(sType);
            //返回0，表示无登录类型signIn(参数：QQ,WeiXin,WeiBo)
            if (loginType == EShareStatus.NotInstalled)
            {
                // Each of the three known platform names gets its own not-installed toast; any
                // other name shows nothing.
                if (sType == "QQ")
                {
                    UIHelper.ShowToast(Application.Current.MainPage, "未检测到已安装QQ应用程序", $"未安装提示", ToastNotificationType.Info);
                }
                else if (sType == "WeiXin")
                {
                    UIHelper.ShowToast(Application.Current.MainPage, "未检测到已安装微信应用程序", $"未安装提示", ToastNotificationType.Info);
                }
                else if (sType == "WeiBo")
                {
                    UIHelper.ShowToast(Application.Current.MainPage, "未检测到已安装新浪微博应用程序", $"未安装提示", ToastNotificationType.Info);
                }
            }
        }

        public async Task LoginSuccess(string UserName, string token)
        {
            // The new token is stored and TempToken and IsReLogin are reset before anything below
            // reads the app state.
            App.CurApp.Token = token;
            App.CurApp.TempToken = null;
            App.CurApp.IsReLogin = false;
            if (this.BindInfo != null)
            {
                // With a pending bind, the bind request is made with the freshly set token, and a
                // non-empty Item1 is shown as the failure reason; BindInfo is cleared either way.
                var obj = new ApiBase(App.CurApp.baseUrl, App.CurApp.Token);
                this.BindInfo.Name = App.CurApp.Token;
                var ret = await obj.Do<string>("api/Account/ThirdPlatformBind", false, this.BindInfo);
                if (string.IsNullOrEmpty(ret.Item1) == false)
                {
                    UIHelper.ShowToast(Application.Current.MainPage, ret.Item1, "账号绑定失败", ToastNotificationType.Warning);
                }

                this.BindInfo = null;
            }

            // App state, including the new token, is saved before navigating back, and LoginGoto
            // runs only after this page has been popped.
            MessagingCenter.Send<LoginViewModel, string>(this, MESSAGE_KEY_LoginOut, UserName.Trim());
            await PropertiesHelper.Save(App.CurApp);
            DependencyService.Get<IDataCollect>(DependencyFetchTarget.GlobalInstance).OnProfileSignIn(UserName);
            await NS.GoBackAsync();
            await App.CurApp.LoginGoto(this);

        }

        public async Task Login()
        {

            // CanLogin depends on IsBusy, so its change is raised here and again when the request
            // ends.
            IsBusy = true;
            NotifyOfPropertyChange(() => CanLogin);

            try
            {
                // Both values are trimmed before sending, so leading or trailing spaces are never
                // part of the credentials.
                var loginModel = new LoginModel()
                {
                    UserName = this.UserName.Trim(),
                    Password = this.Password.Trim(),
                    DeviceId = "1200",
                };

                var apc = new global::App.Api.Account(App.CurApp.baseUrl, "");
                var response = await apc.GetAccessToken(
                        $"{loginModel.UserName}",
                        $"{loginModel.Password}",
                        "/token?validcode=00",
                         "800",
                        "7788");

                // Only a success status leads to LoginSuccess; otherwise ReasonPhrase is shown as
                // the failure text.
                if (response.IsSuccessStatusCode == true)
                {
                    await this.LoginSuccess(this.UserName, response.ReasonPhrase);//调用成功后跳转到主窗口
                }
                else
                {
                    await UIHelper.ShowToast(Application.Current.MainPage, response.ReasonPhrase, "登录失败：", ToastNotificationType.Warning);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a network failure, is caught so the busy state is
                // always cleared below.
                await UIHelper.ShowToast(Application.Current.MainPage, ex.ToAllMsg(), "通讯网络错误：", ToastNotificationType.Warning);
            }

            IsBusy = false;
            NotifyOfPropertyChange(() => CanLogin);
        }

        protected override void OnActivate()
        {
            // Page start and end are reported under the name "LoginView" in OnActivate and
            // OnDeactivate, so each visit is recorded as a matching pair.
            DependencyService.Get<IDataCollect>(DependencyFetchTarget.GlobalInstance).OnPageStart("LoginView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>(DependencyFetchTarget.GlobalInstance).OnPageEnd("LoginView");
            base.OnDeactivate(close);
        }
    }
}
