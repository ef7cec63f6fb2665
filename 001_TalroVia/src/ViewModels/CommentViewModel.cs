/*
 * Lets the user submit an order rating. RecommendCmd passes the Model of the view model given as
 * its parameter to DoAction. DoAction posts selected fields to the order-rating endpoint on a
 * background task and reports the result as a toast. IsBusy is raised while the call runs.
 * Activation and deactivation report page start and end to the data collection service.
 */
using AppClient.Extends;
using TalroVia.Service.Entity;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Toasts;
using Xamarin.Forms;
using AppClient;
using TalroVia.Services;
using Caliburn.Micro;
using TalroVia.Models;
using AsNum.XFControls;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.PerRequest)]
    public class CommentViewModel : BaseVM<EcDto>
    {
        public override string Title
        {
            get
            {
                return "发表评价";
            }
        }
        public string OrderNO { get; set; }
        public ICommand RecommendCmd { get; }
        public CommentViewModel()
        {
            // The command parameter must be a CommentViewModel; its Model, not necessarily this
            // instance's, is what gets sent.
            RecommendCmd = new Command(async (o) =>
            {
                IsBusy = true;
                await DoAction((o as CommentViewModel).Model);
                IsBusy = false;
            });
        }


        /// <summary>
        /// 发送评论
        /// </summary>
        /// <param name="data"></param>
        /// <param name="actionStr"></param>
        /// <returns></returns>
        private Task DoAction(EcDto data, string actionStr = "RateCmt")
        {
            // Any exception is turned into a message inside the task, so the awaited task
            // completes and the command reaches IsBusy = false.
            return Task.Run(async () =>
            {
                var errMsg = "";
                try
                {
                    // The rating count goes out as Qty and Addr as Desc; the first tuple item is
                    // an error message, empty on success.
                    var tu = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>($"api/OrderEc/{actionStr}", false, new BaseDto()
                    {
                        Id = data.Id,
                        Qty = data.CmtN,
                        Desc = data.Addr
                    });
                    errMsg = tu.Item1;
                }
                catch (Exception ex)
                {
                    errMsg = ex.GetAllMsg();
                }
                if (!string.IsNullOrEmpty(errMsg))
                {
                    UIHelper.ShowToast($"{errMsg},请联网后重试", "操作失败", ToastNotificationType.Error);
                }
                else
                {
                    UIHelper.ShowToast("操作成功", "已评价", ToastNotificationType.Success);
                }
            });
        }
        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("CommentView");
            base.OnActivate();
        }
        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("CommentView");
            base.OnDeactivate(close);
        }
    }
}
