using System;
using System.Windows.Input;
using Xamarin.Forms;
using TalroVia.Service.Entity;
using AppClient;
using Plugin.Toasts;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 物流参数收集
    /// </summary>
    [Regist(InstanceMode.Transient)]
    public class ReceiverViewModel : PopupPageBaseVM
    {
        /// <summary>
        /// 消息常量
        /// </summary>
        public static string Refresh_MESSAGE_KEY = "REFRESH_EXPRESS";
        /// <summary>
        /// 商品（第三方）参数
        /// </summary>
        public EcDto ShopOrder { get; set; }
        /// <summary>
        /// 寄件参数
        /// </summary>
        public Order SendOrder { get; set; }
        /// <summary>
        /// 1 商品物流，2 寄件物流
        /// </summary>
        public int OrderType = 1;
        /// <summary>
        /// 收件人姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// 收货地址
        /// </summary>
        public string Addr { get; set; }
        /// <summary>
        /// 地图定位地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string errStr { get; set; }
        /// <summary>
        /// 是否有错误信息
        /// </summary>
        public bool IsErr => !string.IsNullOrEmpty(errStr);
        /// <summary>
        /// 提交下单命令
        /// </summary>
        public ICommand GoDeliveryCmd { get; set; }

        /// <summary>
        /// Validates the name, phone and address, then registers tracking for a shop order when
        /// OrderType is 1 and for a sent parcel otherwise. The popup closes after the request
        /// succeeds or throws; the server's error stays on it.
        /// </summary>
        public ReceiverViewModel()
        {
            //寄件资讯
            GoDeliveryCmd = new Command(async (o) => {
                // Cleared on every run so a message from an earlier attempt does not stay once the
                // fields are filled in.
                errStr = "";
                if (string.IsNullOrEmpty(Name))
                {
                    errStr = "请输入收货人！";
                }
                else if (string.IsNullOrEmpty(Tel))
                {
                    errStr = "请输入电话！";
                }
                else if (string.IsNullOrEmpty(Addr))
                {
                    errStr = "请输入地址！";
                }

                // errStr and IsErr are plain properties, so the view only updates when they are
                // raised here by hand.
                NotifyOfPropertyChange(() => errStr);
                NotifyOfPropertyChange(() => IsErr);

                if (!string.IsNullOrEmpty(errStr))
                {
                    return;
                }

                try
                {
                    var api = new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token);
                    //数据源
                    var model = new Ec_Express();
                    // The phone, name and address go into ShipperCode, ShipperName and
                    // LogisticCode, so the server has to read these fields in the same way.
                    model.ShipperCode = Tel;
                    model.ShipperName = Name;
                    model.LogisticCode = Addr;
                    if (1 == OrderType)
                    {
                        // ShopOrder must be set before the command runs when OrderType is 1, or
                        // this throws and only the error toast is shown.
                        model.OrderCode = ShopOrder.Id;
                        //下单
                        errStr = (await api.Do<String>("api/OrderEc/AddExpress", false, model)).Item1;
                    }
                    else
                    {
                        model.OrderCode = SendOrder.Id;
                        // Longitude goes into State and latitude into EBusinessID, taken from the
                        // last GPS fix, and Reason holds the map address.
                        model.State = App.CurApp.CurLoc.Location.Lng.ToString();
                        model.EBusinessID = App.CurApp.CurLoc.Location.Lat.ToString();
                        model.Reason = Address;

                        //下单
                        var result = await api.Do<String>("api/Senders/AddExpress", false, model);
                        errStr = result.Item1;
                        // An empty Item1 means no error, and only then are listeners told to
                        // refresh this parcel. Shop orders send no message.
                        if (string.IsNullOrEmpty(result.Item1))
                        {
                            //发送消息
                            MessagingCenter.Send(this
                                , Refresh_MESSAGE_KEY
                                , this.SendOrder);
                        }
                    }

                    // A server error stays on the popup, as the missing fields do; else it closes.
                    if (IsErr)
                    {
                        NotifyOfPropertyChange(() => errStr);
                        NotifyOfPropertyChange(() => IsErr);
                        return;
                    }
                    GoCancelCmd.Execute(null);
                }
                catch (Exception)
                {
                    UIHelper.ShowToast(Application.Current.MainPage, "物流信息订阅异常，请稍后再试！", "错误提示：", ToastNotificationType.Error);
                    GoCancelCmd.Execute(null);
                }
            });

            // The handler is added in the constructor and removed when the popup closes.
            App.CurApp.GoGpsOk += CurApp_GoGpsOk;

            App.CurApp.OpenLocation();
        }

        /// <summary>
        /// Runs when a GPS fix arrives and shows the formatted address from the current location.
        /// </summary>
        private void CurApp_GoGpsOk()
        {
            Address = App.CurApp.CurLoc.Formatted_Address;

            NotifyOfPropertyChange(() => Address);
        }

        protected override void OnActivate()
        {
            DependencyService.Get<Services.IDataCollect>().OnPageStart("ReceiverView");

            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<Services.IDataCollect>().OnPageEnd("ReceiverView");
            if (close)
                App.CurApp.GoGpsOk -= CurApp_GoGpsOk;
            base.OnDeactivate(close);
        }
    }
}
