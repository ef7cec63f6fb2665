/*
 * Drives a paged list of EcDto orders through the ListBase base class, filtered by Role and by
 * Step1/Step2. Each row has a single action button, and the text in CmdTxt decides which flow that
 * button starts. GetDatas queries api/OrderEc/GetList and refills Datas2. The doSend, doBuyAgain
 * and DoAction methods hand off to popups, navigation and MessagingCenter messages. Because the
 * class is marked with InstanceMode.Singleton, Role, Step1, Step2 and Datas2 carry over between
 * visits, and every action reads whatever values were set last.
 */
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AsNum.XFControls.RefreshListView;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Windows.Input;
using AppClient;
using Caliburn.Micro;
using TalroVia.Services;
using System.Collections;
using System.Runtime.CompilerServices;
using Plugin.Toasts;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 我的订单
    /// </summary>
    [Regist(InstanceMode.Singleton)]
    public class SellerMyOrderListViewModel : ListBase<EcDtoEx>
    {
        /// <summary>
        /// 添加商品到购物车的消息
        /// </summary>
        public static readonly string MESSAGE_KEY_AddToCart = "ADDTOCART";

        public const string RefreshKey = "RefreshCmdAllEcOrderList";

        /// <summary>
        /// This collection is reused across loads: GetDatas clears and refills this same instance
        /// and returns it. A later load therefore changes what an earlier call returned.
        /// </summary>
        private ObservableCollection<EcDtoEx> _Datas2 = new ObservableCollection<EcDtoEx>();
        public ObservableCollection<EcDtoEx> Datas2
        {
            get { return _Datas2; }
            set { _Datas2 = value; }
        }

        public override string Title { get; set; } = "进行中";

        /// <summary>
        /// Step1 and Step2 go into the query as step1 and step2. Step1 also picks the buyer's
        /// button text in CmdTxt.
        /// </summary>
        public int Step1 { get; set; } = 1;
        public int Step2 { get; set; } = 4;

        private string _Role = "sale";
        public string Role
        {
            get
            {
                return _Role;
            }
            set
            {
                _Role = value;
                this.NotifyOfPropertyChange(() => this.Role);

                // CmdTxt is derived from Role, so it is notified here too. Without this, the bound
                // button text would keep the previous role's wording.
                this.NotifyOfPropertyChange(() => this.CmdTxt);
            }
        }

        public string CmdTxt
        {
            get
            {
                // Role is compared after ToLower, so "Sale" also matches. For "buy", Step1 0 gives
                // pay, 1 to 4 (or a negative value) gives confirm receipt, and 5 or more gives
                // review. Any other role gives an empty string. The defaults, "sale" with Step1 1,
                // give the ship text.
                if (this.Role.ToLower() == "sale")
                    return "去发货";

                if (this.Role.ToLower() == "buy")
                {
                    if (this.Step1 == 0)
                        return "去付款";
                    else if (this.Step1 < 5)
                        return "确认收货";
                    else if (this.Step1 >= 5)
                        return "评价";
                }
                return "";
            }
        }

        public bool CanBuyAgain
        {
            get
            {
                return this.Role.ToLower() == "buy";
            }
        }

        public int Size
        {
            get
            {
                // The size is 34 on iOS and 28 on every other platform.
                if (Device.OS == TargetPlatform.iOS) return 34;
                else return 28;
            }
        }

        public ICommand ShowDetailCmd { get; set; }

        public SellerMyOrderListViewModel()
        {
            ShowDetailCmd = new Command(
                (o) =>
                {
                    // The parameter is expected to be an EcDtoEx row, and only its wrapped Model
                    // is passed to ShowDetail.
                    var modelWrap = o as EcDtoEx;
                    this.ShowDetail(modelWrap.Model);
                });
        }

        protected override async Task<Tuple<bool, IEnumerable<EcDtoEx>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
        {
            // The client address and token always come from App.CurApp. resUrl is rebuilt below no
            // matter what the caller passed.
            var cl = new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token)
            {
                Page = page
            };

            // The filter values come from Model and may be null, in which case they go into the
            // query as empty values; the text ones are URI-escaped.
            resUrl = $"api/OrderEc/GetList?page={page}&tag=1&role={this.Role}&step1={this.Step1}&step2={this.Step2}&type={this.Model?.Model.Type}&sub={this.Model?.Model.Sub}&pId={Uri.EscapeDataString(this.Model?.Model.PId ?? "")}&groupId={Uri.EscapeDataString(this.Model?.Model.Code ?? "")}&keyStr={Uri.EscapeDataString(this.Model?.Model.Name ?? "")}";

            var res = await cl.Do<IEnumerable<EcDto>>(resUrl);
            // An empty Item1 means success, and the list is then replaced by this response alone.
            // On failure, Datas2 keeps its previous rows, and they are returned with false.
            if (string.IsNullOrEmpty(res.Item1))
            {
                this.Datas2.Clear();

                foreach (var item in res.Item2.ToList())
                {
                    // Group-sales orders enter the list with Checked reset to false.
                    if (item.IsGroupSales)
                    {
                        item.Checked = false;
                    }
                    this.Datas2.Add(new EcDtoEx(item));
                }
            }
            return new Tuple<bool, IEnumerable<EcDtoEx>>(string.IsNullOrEmpty(res.Item1), this.Datas2);
        }

        public void ShowDetail(EcDto data)
        {
            Caliburn.Micro.Xamarin.Forms.NavigationExtensions.For<SellerOrderDetailViewModel>(IoC.Get<Caliburn.Micro.Xamarin.Forms.INavigationService>()).WithParam(p => p.Model, data).Navigate(true);
        }

        public void doCall(EcDtoEx data)
        {
            // Builds a tel: URI from the order's Tel and hands it to the root view model's
            // GoUrlCmd. For example, Tel 12345 becomes tel:12345.
            IoC.Get<RootViewModel>().GoUrlCmd.Execute("tel:" + data.Model.Tel);
        }

        public void doBuyAgain(EcDtoEx data)
        {
            // Group-sales orders are refused with an error toast before any event, navigation or
            // message.
            if (data.Model.IsGroupSales)
            {
                UIHelper.ShowToast("团购商品不能再次购买", "购买失败", ToastNotificationType.Error);
                return;
            }

            DependencyService.Get<IDataCollect>().OnEvent("buyagain");

            IoC.Get<ShoppingCartPopupViewModel>().Title = "我的购物车";

            // Navigation is started but not awaited, so the AddToCart message below may be sent
            // while the cart page is still opening.
            IoC.Get<INavigationService>().NavigateToViewModelAsync<ShoppingCartPopupViewModel>(null, true);

            // Each item from Details.Clone() gets Code set to the order Title. Its Items is
            // replaced by a single entry whose empty key maps to its Unit. All the items then go
            // out in one message.
            var clons = data.Model.Details.Clone();
            foreach (var item in clons)
            {
                item.Code = data.Model.Title;
                item.Items = new Dictionary<string, string>();
                item.Items.Add("", item.Unit);
            }
            MessagingCenter.Send(this, MESSAGE_KEY_AddToCart, clons);
        }

        public void goGoodsDetail(EcDto data)
        {
            // The cart subscribes to GoGoodsDetail; it is made on first use, which may not have come yet.
            _ = ShoppingCart.Instance.Value;
            MessagingCenter.Send(this, "GoGoodsDetail", data);
        }

        public void doSend(EcDtoEx data)
        {
            // The branch follows CmdTxt, so it depends on Role and Step1 rather than on the tapped
            // order's own state. An empty CmdTxt does nothing.
            if (this.CmdTxt == "去发货")
            {
                // For sellers, this opens the express popup for this order with OrderType 0.
                PopupHelper.PopupAsync(new ViewModels.ExpressViewModel() { ShopOrder = data.Model, OrderType = 0 });
            }
            else if (this.CmdTxt == "确认收货")
            {
                DoAction(data.Model, "MyOk");
            }
            else if (this.CmdTxt == "去付款")
            {
                IoC.Get<ShoppingCartPopupViewModel>().Title = "我的购物车";

                IoC.Get<INavigationService>().NavigateToViewModelAsync<ShoppingCartPopupViewModel>(null, true);
                // RePay carries the order to the cart. It is sent once navigation has started,
                // without waiting for it.
                MessagingCenter.Send<SellerMyOrderListViewModel, EcDto>(this, "RePay", data.Model);
            }
            else if (this.CmdTxt == "评价")
            {
                Caliburn.Micro.Xamarin.Forms.NavigationExtensions.For<CommentViewModel>(IoC.Get<Caliburn.Micro.Xamarin.Forms.INavigationService>()).WithParam(p => p.Model, data.Model).Navigate(true);
            }
        }

        private void DoAction(EcDto data, string actionStr = "")
        {
            // The work runs on a task that nothing waits for, so doSend returns at once. The
            // outcome shows up only as toasts and the refresh message.
            Task.Run(async () =>
            {
                string msg = "";
                try
                {
                    // The action name becomes the last path segment, and only the order Id is
                    // sent. For example, MyOk calls api/OrderEc/MyOk.
                    var res = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token)
                      .Do<string>($"api/OrderEc/{actionStr}",
                      false, new BaseDto() { Id = data.Id});

                    msg = res.Item1;
                }
                catch(Exception ex)
                {
                    // A thrown exception takes the same path as an error text returned by the API,
                    // so both end in a single failure toast.
                    msg = ex.GetAllMsg();
                }
                
                if (!string.IsNullOrEmpty(msg))
                {
                    UIHelper.ShowToast($"{msg},请联网后重试", "操作失败", ToastNotificationType.Error);
                }
                else
                {
                    // Action names are compared after ToLower. Every successful action, including
                    // ones with no toast here, still sends RefreshKey with an empty string.
                    if (actionStr.ToLower() == "regomypay")
                    {
                        UIHelper.ShowToast("已用平台帐户余额支付", "操作成功", ToastNotificationType.Success);
                    }
                    else if (actionStr.ToLower() == "myok")
                    {
                        UIHelper.ShowToast("本订单已确认完成", "操作成功", ToastNotificationType.Success);
                    }
                    //订单列表
                    MessagingCenter.Send(this, SellerMyOrderListViewModel.RefreshKey, "");
                }

            });

        }



        #region override method
        protected override void OnActivate()
        {
            // OnPageStart and OnPageEnd use the same page name, so the two analytics calls pair
            // up.
            DependencyService.Get<IDataCollect>().OnPageStart("SellerMyOrderListView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("SellerMyOrderListView");
            base.OnDeactivate(close);
        }
        #endregion
    }
}
