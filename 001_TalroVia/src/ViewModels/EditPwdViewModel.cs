/*
 * Lets a signed-in user change their password. OldPwd and Pwd feed CanLogin, which allows
 * submitting only when both hold non-blank text and no request is running. GoCmd posts both values
 * with the current token. An empty error text in the reply means success and sends the user to the
 * login page; a reply error or a thrown exception is shown as an error toast.
 */
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using System;
using System.Linq.Expressions;
using Xamarin.Forms;
using TalroVia.Service.Entity;
using AppClient;
using TalroVia.Services;
namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.InstancePerRequest)]
    public class EditPwdViewModel : BaseVM
    {
        public override string Title
        {
            get { return "修改密码"; }
        }

        string _OldPwd;
        public string OldPwd
        {
            get { return _OldPwd; }
            set
            {
                _OldPwd = value;
                // Raising CanLogin on each change lets a bound button re-evaluate its enabled
                // state as the user types.
                NotifyOfPropertyChange(() => CanLogin);
            }
        }

        string _password;
        public string Pwd
        {
            get { return _password; }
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
                // Whitespace-only input counts as missing; for example "  " in either field keeps
                // this false.
                return !String.IsNullOrWhiteSpace(OldPwd) && !String.IsNullOrWhiteSpace(Pwd) && !this.IsBusy;
            }
        }

        public EditPwdViewModel(INavigationService ns)
        {
            this.GoCmd = new Command(async () =>
            {
                this.IsBusy = true;
                try
                {
                    // 验证输入密码的合法性
                    if (string.IsNullOrEmpty(OldPwd))
                    {
                        // Only a null or empty old password is caught here, so whitespace-only
                        // text still reaches the request.
                        await UIHelper.ShowToast(Application.Current.MainPage, "请输入原密码", "缺少输入数据", Plugin.Toasts.ToastNotificationType.Error);
                    }
                    else
                    {
                        // Both passwords travel in the request body, not in the URL that logs record.
                        // A null new password is sent as empty text.
                        var data = await new ApiBase(App.CurApp.baseUrl,App.CurApp.Token).Do<string>("api/Account/ChangeMyPwd", false, new { oldPwd = this.OldPwd, newPwd = this.Pwd ?? "" });
                        var tok = data;
                        // Item1 carries the server's error text; null or empty means the change
                        // was accepted.
                        if (string.IsNullOrEmpty(tok.Item1))
                        {
                            //保存密码成功
                            UIHelper.ShowToast(tok.Item1, "您的密码已成功修改",Plugin.Toasts.ToastNotificationType.Success);
                            // 退出系统重新登录
                            await NS.NavigateToViewModelAsync<LoginViewModel>(null,true);
                        }
                        else
                        {
                            //保存密码操作出错；弹出错误消息
                            UIHelper.ShowToast(tok.Item1, "密码修改失败",Plugin.Toasts.ToastNotificationType.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    await UIHelper.ShowToast(Application.Current.MainPage, ex.GetAllMsg(), "密码修改失败",Plugin.Toasts.ToastNotificationType.Error);
                }
                // Reached after both the normal path and the caught exception, so the busy flag
                // clears either way.
                this.IsBusy = false;
            });
            // The command reads NS only when it runs, so assigning it after building the command
            // is enough.
            this.NS = ns;
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("EditPwdView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("EditPwdView");
            base.OnDeactivate(close);
        }
    }
}
