/*
 * Handles a withdrawal application whose details sit in the three text fields Name, Code and Desc
 * of the shared Model. GoCmd submits them once all three are filled. A success shows a
 * confirmation and returns to the previous page, while a server error text or an exception is
 * shown as an error toast. On activation, when Model has no Code yet, the last submitted details
 * are fetched in the background and copied into Model so the form comes prefilled. Page start and
 * end are reported to the data-collection service.
 */
using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using TalroVia.Services;
using Plugin.Toasts;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 提现申请页面
    /// </summary>
    [Regist(InstanceMode.InstancePerRequest)]
    public class MoneyOutViewModel : BaseVM<BaseDto>
    {
        public override string Title
        {
            get { return "申请提现"; }
        }

        public MoneyOutViewModel(SimpleContainer container, INavigationService ns)
        {
            this.NS = ns;
            this.container = container;
            this.GoCmd = new Command(async () =>
            {
                // Any empty field stops here, before IsBusy is set, so no request is made.
                if (String.IsNullOrEmpty(Model.Name) || String.IsNullOrEmpty(Model.Code) || String.IsNullOrEmpty(Model.Desc))
                {
                    await UIHelper.ShowToast(Application.Current.MainPage,"请输入开户名、开户行全称、银行卡号", "缺少输入数据", Plugin.Toasts.ToastNotificationType.Error);
                }
                else
                {
                    string errStr = "";
                    this.IsBusy = true;
                    try
                    {
                        // The whole Model is sent as the request body; an empty Item1 in the reply
                        // means the server accepted it.
                        var result = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>("api/Account/RegMoneyCard", false, Model);
                        errStr = result.Item1;
                        if (string.IsNullOrEmpty(errStr))
                        {
                            await UIHelper.ShowToast(Application.Current.MainPage,"您的申请已提交,请等候审核", "操作成功", Plugin.Toasts.ToastNotificationType.Success);
                            await NS.GoBackAsync(true);
                        }
                        else
                        {
                            await UIHelper.ShowToast(Application.Current.MainPage,string.Format("{0}", errStr), "提交失败", Plugin.Toasts.ToastNotificationType.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        errStr = ex.GetAllMsg();
                        await UIHelper.ShowToast(Application.Current.MainPage,string.Format("{0}", errStr), "提交失败", Plugin.Toasts.ToastNotificationType.Error);
                    }
                    // Runs after success, a server error and a caught exception alike, so the busy
                    // state always clears.
                    this.IsBusy = false;

                }
            });
        }

        public ICommand GoCmd { get; }

        protected override void OnActivate()
        {
            // Skipped when Model already has a Code, so details already present are not
            // overwritten.
            if (string.IsNullOrEmpty(Model.Code))
            {
                // Not awaited: page tracking and base activation go ahead while the request runs
                // on a pool thread.
                Task.Run(async () =>
                {
                    var data = await new  ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<BaseDto>("api/Account/GetMyLastMoneyOut");
                    var link = data;
                    if (string.IsNullOrEmpty(link.Item1))
                    {
                        // A null record leaves the form as it is.
                        if (link.Item2 != null)
                        {
                            this.Model.Code = link.Item2.Code;
                            this.Model.Name = link.Item2.Name;
                            this.Model.Desc = link.Item2.Desc;
                            // Model as a whole is notified because its fields are set directly
                            // rather than through this view model.
                            this.NotifyOfPropertyChange(() => Model);
                        }
                    }
                });
            }
            DependencyService.Get<IDataCollect>().OnPageStart("MoneyOutView");
            base.OnActivate();

        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("MoneyOutView");
            base.OnDeactivate(close);
        }
    }
}
