/*
 * Lists the user's sent parcel orders page by page from api/Senders/GetList, wrapping each Order
 * in an OrderEx. The view binds MyRefreshCmd and MyLoadMoreCmd, which guard the base list's
 * RefreshCmd and LoadMoreCmd and record the page step in oldNextPage. A refresh resets that
 * record. Refresh messages from the order centre and the surcharge, password confirmation and
 * receiver pages all rerun the refresh. Tapping an order opens its detail page, and the surcharge
 * command opens RequestDPriceViewModel as a popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using TalroVia.Services;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 我的寄件: the user's parcel orders, the tab inside the order centre.
    /// </summary>
    [Regist(InstanceMode.PerRequest)]
    public class MyOrdersViewModel : ListBase<OrderEx>
    {
        /// <summary>
        /// NextPage at the moment the last load-more was fired; 0 after a refresh.
        /// </summary>
        int oldNextPage = 0;

        public override string Title => "我的寄件";

        public ICommand MyRefreshCmd { get; }
        public ICommand MyLoadMoreCmd { get; }
        public ICommand ShowInfoCmd { get; }
        public ICommand PayDPriceCmd { get; }

        public MyOrdersViewModel()
        {
            MyRefreshCmd = new Command(o =>
            {
                oldNextPage = 0;
                RefreshCmd.Execute(null);
            });
            MyLoadMoreCmd = new Command(o =>
            {
                // Off Android, one load per page step, as in the other paged lists.
                if (!InLoading && IsHadMore && (Device.OS == TargetPlatform.Android || oldNextPage == NextPage - 1))
                {
                    // With this record, repeated scroll events at the same NextPage fire no second
                    // load. For example, once oldNextPage is 3, another load fires only when
                    // NextPage has reached 4.
                    oldNextPage = NextPage;
                    LoadMoreCmd.Execute(null);
                }
            });
            ShowInfoCmd = new Command(o =>
            {
                IoC.Get<INavigationService>().For<MyOrderDetailViewModel>().WithParam(p => p.Data, ((OrderEx)o).Model).Navigate(true);
            });
            // 补差价: the surcharge popup in pay mode, paying the way the order was paid.
            PayDPriceCmd = new Command(o =>
            {
                var vm = IoC.Get<RequestDPriceViewModel>();
                vm.SendOrder = ((OrderEx)o).Model;
                vm.ActionType = 0;
                PopupHelper.PopupAsync(vm);
            });
            // Each subscription ignores its int or Order payload and just reruns the refresh,
            // which also resets oldNextPage.
            MessagingCenter.Subscribe<OrderCenterViewModel, int>(this, OrderCenterViewModel.MESSAGE_KEY, (s, i) => MyRefreshCmd.Execute(null));
            MessagingCenter.Subscribe<RequestDPriceViewModel, Order>(this, RequestDPriceViewModel.Refresh_MESSAGE_KEY, (s, p) => MyRefreshCmd.Execute(null));
            MessagingCenter.Subscribe<ConfirmByPswViewModel, Order>(this, ConfirmByPswViewModel.Refresh_MESSAGE_KEY, (s, p) => MyRefreshCmd.Execute(null));
            MessagingCenter.Subscribe<ReceiverViewModel, Order>(this, ReceiverViewModel.Refresh_MESSAGE_KEY, (s, p) => MyRefreshCmd.Execute(null));
        }

        protected override async Task<Tuple<bool, IEnumerable<OrderEx>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
        {
            var res = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<IEnumerable<Order>>($"api/Senders/GetList?page={page}");
            // Item1 of Do's result is the error text, so only a null or empty Item1 counts as
            // success. A null Item2 gives a null list, not an empty one.
            return Tuple.Create(string.IsNullOrEmpty(res.Item1), res.Item2?.Select(d => new OrderEx(d)).ToList() as IEnumerable<OrderEx>);
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("MyOrdersView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("MyOrdersView");
            base.OnDeactivate(close);
        }
    }
}
