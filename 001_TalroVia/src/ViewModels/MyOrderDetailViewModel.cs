/*
 * Shows one order to the courier and offers whichever next step its status flags allow. Data
 * drives CanPick and CanDeliver, and the confirm, receiver and surcharge commands open popups
 * seeded with that same order. While the page is active it listens for the refresh messages of
 * those three popups and goes back when any of them arrives; deactivation removes the handlers.
 * Express traces open either in the system browser or in an in-app web page.
 */
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using TalroVia.Services;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.PerRequest)]
    public class MyOrderDetailViewModel : BaseVM
    {
        private Order _data;

        public override string Title
        {
            get
            {
                return "拜托送详情";
            }
        }

        public TalroVia.Service.Entity.Order Data
        {
            get
            {
                return this._data;
            }
            set
            {
                // The setter also raises CanPick and CanDeliver, because both are derived from
                // Data.Status and have no setters of their own.
                this._data = value;
                base.NotifyOfPropertyChange(() => this.Data);
                base.NotifyOfPropertyChange(() => this.CanPick);
                base.NotifyOfPropertyChange(() => this.CanDeliver);
            }
        }

        /// <summary>
        /// The courier's steps follow the status flags: pickup once paid, then receivers, surcharge
        /// and delivery until delivered.
        /// </summary>
        public bool CanPick => Data != null && Data.Status.HasFlag(OrderStatus.Paied) && !Data.Status.HasFlag(OrderStatus.Picked);
        /// <summary>
        /// Example: Status Paied alone gives CanPick true and CanDeliver false; Paied with Picked
        /// gives the reverse; once Deliveried is also set, both are false.
        /// </summary>
        public bool CanDeliver => Data != null && Data.Status.HasFlag(OrderStatus.Picked) && !Data.Status.HasFlag(OrderStatus.Deliveried);

        public ICommand ConfirmCmd { get; }
        public ICommand ReceiverCmd { get; }
        public ICommand RequestDPriceCmd { get; }

        public ICommand ShowTracesCmd { get; }

        public ICommand GoTracesCmd { get;  }

        public MyOrderDetailViewModel(SimpleContainer container, INavigationService ns)
        {
            this.container = container;
            NS = ns;

            ConfirmCmd = new Command(() =>
            {
                var vm = IoC.Get<ConfirmByPswViewModel>();
                vm.SendOrder = Data;
                // One password popup serves both steps: ConfirmType is 1 while pickup is allowed,
                // and 2 otherwise.
                vm.ConfirmType = CanPick ? 1 : 2;
                vm.Psw = "";
                PopupHelper.PopupAsync(vm);
            });
            // ReceiverViewModel is created directly with OrderType 2, while the other two popups
            // are resolved through IoC.
            ReceiverCmd = new Command(() => PopupHelper.PopupAsync(new ReceiverViewModel() { SendOrder = Data, OrderType = 2 }));
            RequestDPriceCmd = new Command(() =>
            {
                var vm = IoC.Get<RequestDPriceViewModel>();
                vm.SendOrder = Data;
                vm.ActionType = 1;
                PopupHelper.PopupAsync(vm);
            });

            this.ShowTracesCmd = new Command(new System.Action<object>((o) =>
            {
                // The command parameter must be an Ec_Express; the cast throws for any other type.
                var p = (Ec_Express)o;

                // On iOS the tracking page opens in the system browser with a callback address
                // back to the app; elsewhere the same query opens in H5_CmsViewModel, passed as
                // "Model" in a BaseDto that holds the title in Name and the address in Id.
                if (Device.OS == Xamarin.Forms.TargetPlatform.iOS)
                {
                    Device.OpenUri(new Uri("http://m.kuaidi100.com/index_all.html?type=" + p.ShipperName + "&postid=" + p.LogisticCode + "&callbackurl=http://m.galvador.example/openApp.html?toApp=galvador"));
                }
                else
                {
                    var query = new Dictionary<string, object>();
                    var d = new BaseDto()
                    {
                        Name = p.LogisticCode + " 物流信息",
                        Id = "http://m.kuaidi100.com/index_all.html?type=" + p.ShipperName + "&postid=" + p.LogisticCode,
                    };

                    query.Add("Model", d);

                    ns.NavigateToViewModelAsync<H5_CmsViewModel>(query, true);
                }
            }));

            GoTracesCmd = new Command(new Action<object>((o) =>
              {
                  Ec_Express p = null;
                  int index = 0;
                  // The trace's Remark holds the index of its express as a decimal string: Remark
                  // "1" selects the second entry of Data.Expresses, and if nothing matches, p
                  // stays null.
                  foreach (var item in this.Data.Expresses)
                  {
                      if(index.ToString() == ((Trace)o).Remark)
                      {
                          p = item;
                          break;
                      }
                      index++;
                  }

                  IoC.Get<INavigationService>()
                     .For<TraceViewModel>()
                     .WithParam(vm => vm.Express, p)
                     .Navigate();
              }));
        }


        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>(DependencyFetchTarget.GlobalInstance).OnPageStart("MyOrderDetailView");
            // Back to the list, which reloads on the same messages.
            MessagingCenter.Subscribe<ConfirmByPswViewModel, Order>(this, ConfirmByPswViewModel.Refresh_MESSAGE_KEY, (s, p) => NS.GoBackAsync());
            MessagingCenter.Subscribe<ReceiverViewModel, Order>(this, ReceiverViewModel.Refresh_MESSAGE_KEY, (s, p) => NS.GoBackAsync());
            MessagingCenter.Subscribe<RequestDPriceViewModel, Order>(this, RequestDPriceViewModel.Refresh_MESSAGE_KEY, (s, p) => NS.GoBackAsync());
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>(DependencyFetchTarget.GlobalInstance).OnPageEnd("MyOrderDetailView");
            // These unsubscriptions pair the subscriptions made in OnActivate, so reactivating the
            // page does not stack duplicate handlers that would each call GoBackAsync.
            MessagingCenter.Unsubscribe<ConfirmByPswViewModel, Order>(this, ConfirmByPswViewModel.Refresh_MESSAGE_KEY);
            MessagingCenter.Unsubscribe<ReceiverViewModel, Order>(this, ReceiverViewModel.Refresh_MESSAGE_KEY);
            MessagingCenter.Unsubscribe<RequestDPriceViewModel, Order>(this, RequestDPriceViewModel.Refresh_MESSAGE_KEY);
            base.OnDeactivate(close);
        }
    }
}
