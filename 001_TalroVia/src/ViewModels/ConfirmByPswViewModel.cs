/*
 * Drives a password popup that confirms either pickup (ConfirmType 1) or delivery (ConfirmType 2)
 * of SendOrder. The ConfirmType setter picks the prompt and button text, TextChangedHandler shows
 * the button once six characters are typed, and ConfirmCmd posts the order id, password, current
 * location and chosen carrier to the pickup or finish endpoint. On success it closes the popup,
 * shows a toast and broadcasts Refresh_MESSAGE_KEY with the order. The constructor subscribes to
 * GPS updates so Address is filled in before confirming. SendOrder must be set before
 * ShowExpresses or ShowExpress are read.
 */
using AppClient;
using Caliburn.Micro;
using Plugin.Toasts;
using TalroVia.Service.Entity;
using TalroVia.Services;
using TalroVia.Views;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Single)]
    public class ConfirmByPswViewModel : PopupPageBaseVM
    {
        int _confirmType = 0;
        bool _showBtn = false;

        public Order SendOrder { get; set; }

        /// <summary>
        /// Sent through MessagingCenter after a successful confirmation, with this view model as
        /// sender and SendOrder as the argument.
        /// </summary>
        public static string Refresh_MESSAGE_KEY = "REFRESH_EXPRESS";

        /// <summary>
        /// Lists only carriers whose Success is false; when Expresses is null a single empty
        /// Ec_Express is returned so the picker still has one entry.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Ec_Express> ShowExpresses
        {
            get
            {
                var result = new System.Collections.Generic.List<Ec_Express>();
                if (SendOrder.Expresses != null)
                {
                    foreach (var it in SendOrder.Expresses)
                    {
                        if (!it.Success)
                        {
                            result.Add(it);
                        }
                    }
                }
                else
                {
                    result.Add(new Ec_Express());
                }
                return result;
            }
        }
        public Ec_Express SelExpress { get; set; }

        /// <summary>
        /// Tips and BtnText raise no change notice, so their values come only from this setter;
        /// Tips is also reused as the error text for an empty password.
        /// </summary>
        public int ConfirmType
        {
            get
            {
                return this._confirmType;
            }
            set
            {
                this._confirmType = value;
                if (ConfirmType == 1)
                {
                    this.Tips = "请输入取货密码";
                    this.BtnText = "确认取货";
                }
                else
                {
                    this.Tips = "请输入收货密码";
                    this.BtnText = "确认送达";
                }
            }
        }

        public bool ShowExpress
        {
            get
            {
                // True only for delivery (2) when the order's ExpressDesc contains the same-city
                // delivery text.
                if (ConfirmType != 2 || !SendOrder.ExpressDesc.Contains("同城配送"))
                    return false;

                return true;
            }
        }
        public int ExpressHeight
        {
            get
            {
                // The carrier area gets 120 when shown and collapses to 0 otherwise.
                if (!ShowExpress)
                    return 0;
                return 120;
            }
        }

        public string Psw { get; set; }
        public string Tips { get; set; }
        public string Address { get; set; }
        public string BtnText { get; set; }

        public bool ShowBtn
        {
            get
            {
                return _showBtn;
            }
            set
            {
                _showBtn = value;
                NotifyOfPropertyChange(() => ShowBtn);
            }
        }

        public string errStr
        {
            get;set;
        }

        /// <summary>
        /// errStr raises no notice of its own, so every change to it is followed by manual notices
        /// for errStr and IsErr.
        /// </summary>
        public bool IsErr
        {
            get
            {
                return !string.IsNullOrEmpty(errStr);
            }
        }

        
        public ICommand ConfirmCmd { get; set; }

        /// <summary>
        /// Hides the confirm button and clears any shown error.
        /// </summary>
        private void ReSet()
        {
            this.ShowBtn = false;
            this.NotifyOfPropertyChange(() => ShowBtn);
            errStr = "";
            this.NotifyOfPropertyChange(() => errStr);
            this.NotifyOfPropertyChange(() => IsErr);
        }

        public ConfirmByPswViewModel()
        {
            // Posts the confirmation; IsBusy stays true from the request until the result or
            // exception has been handled.
            ConfirmCmd = new Xamarin.Forms.Command(async (o) =>
            {
                // An empty password shows the prompt as the error and sends nothing.
                if (string.IsNullOrEmpty(Psw))
                {
                    errStr = Tips;
                    NotifyOfPropertyChange(() => errStr);
                    NotifyOfPropertyChange(() => IsErr);
                    return;
                }

                errStr = "";
                var order = new BaseDto();
                order.Id = SendOrder.Id;
                order.Code = Psw;
                IsBusy = true;

                try
                {


                    // Location is attached only when the current location, its address parts and
                    // coordinates are all present; the address text comes from the GPS callback.
                    if (App.CurApp.CurLoc != null && App.CurApp.CurLoc.AddressComponent != null && App.CurApp.CurLoc.Location != null)
                    {
                        order.Loc = new LbsPostion(App.CurApp.CurLoc.Location.Lng, App.CurApp.CurLoc.Location.Lat);
                        order.Loc.Addr = Address;
                    }

                    // Unlike the comment list, this call uses only the login token, with no
                    // fallback to the temporary one.
                    var api = new ApiBase(App.CurApp.baseUrl, App.CurApp.Token);
                    var url = "api/Senders/PickGood";
                    if (ConfirmType == 2)
                    {
                        url = "api/Senders/FinishGood";
                        // The chosen carrier goes with the delivery; without one (the picker shows
                        // only for same-city delivery) none is sent.
                        order.Name = SelExpress?.ShipperCode;
                    }
                    var result = await api.Do<string>(url, false, order);

                    // The first tuple item is the error message; an empty one means the server
                    // accepted the password.
                    errStr = result.Item1;
                    if (string.IsNullOrEmpty(errStr))
                    {
                        // The popup closes first, then the toast matching the confirm type shows,
                        // then listeners are told to refresh this order.
                        this.GoCancelCmd.Execute(null);
                        if (this.ConfirmType == 1)
                        {
                            Xamarin.Forms.UIHelper.ShowToast(Application.Current.MainPage, "已确认取货，请及时配送！", "操作成功", ToastNotificationType.Success);
                        }
                        else
                        {
                            Xamarin.Forms.UIHelper.ShowToast(Application.Current.MainPage, "已确认送达，请继续努力！", "操作成功", ToastNotificationType.Success);
                        }
                        MessagingCenter.Send(this, Refresh_MESSAGE_KEY, SendOrder);
                    }
                    else
                    {
                        NotifyOfPropertyChange(() => errStr);
                        NotifyOfPropertyChange(() => IsErr);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is shown as its combined message instead of escaping the
                    // command.
                    errStr = ex.GetAllMsg();
                    NotifyOfPropertyChange(() => errStr);
                    NotifyOfPropertyChange(() => IsErr);

                }

                IsBusy = false;
            });

            // Subscribes to GPS success and starts location so Address is ready by the time the
            // user confirms.
            App.CurApp.GoGpsOk += CurApp_GoGpsOk;
            App.CurApp.OpenLocation();
        }
        /// <summary>
        /// Fewer than six characters, e.g. "12345", hides the button and clears the error; "123456"
        /// or longer shows it.
        /// </summary>
        public void TextChangedHandler(string newKeyWord)
        {
            if (string.IsNullOrEmpty(newKeyWord))
            {
                this.ReSet();
                return;
            }
            if (newKeyWord.Length < 6)
            {
                this.ReSet();
                return;
            }
            this.ShowBtn = true;

        }

        void CurApp_GoGpsOk()
        {
            // Stores the formatted address that ConfirmCmd sends as the location's address.
            this.Address = App.CurApp.CurLoc.Formatted_Address;
            NotifyOfPropertyChange(() => this.Address);
        }

        protected override void OnActivate()
        {
            // Reports the page's start and end to the IDataCollect service under the view's name.
            Xamarin.Forms.DependencyService.Get<IDataCollect>().OnPageStart("ConfirmByPswView");
            base.OnActivate();
        }
        protected override void OnDeactivate(bool close)
        {
            Xamarin.Forms.DependencyService.Get<IDataCollect>().OnPageEnd("ConfirmByPswView");
            base.OnDeactivate(close);
        }
    }
}
