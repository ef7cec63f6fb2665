/*
 * Builds a singleton order page that holds three buyer-role order lists, shown as tabs of a
 * TabView named myTabView. LoadSubVMs creates the three sub-lists once, during construction, and
 * later calls only put the tab back to index 1 when that list is marked selected. Construction and
 * every activation register a handler for "RefreshCmdAllEcOrderList" messages sent by any
 * sub-list; the handler runs RefreshCmd on every sub-list. Page start and end are reported to the
 * IDataCollect service on activation and deactivation.
 */
using AppClient;
using TalroVia.Services;
using TalroVia.Service.Entity;
using System.Collections.Generic;
using Xamarin.Forms;
using AsNum.XFControls;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Singleton)]
    public class OrderListViewModel : StoreBaseVM<EcDto>
    {
        public override string Title
        {
            get
            {
                return "我的订单";
            }
        }

        public override char Icon
        {
            get
            {
                return '\uF0F6';
            }
        }
        public string TabName
        {
            get
            {
                return "订单";
            }
        }

        public char TabIcon
        {
            get
            {
                return '\uF0F6';
            }
        }
        /// <summary>
        /// Unpaid orders (step 0), whose button is 去付款; last in SubVMs so ListC keeps index 1.
        /// </summary>
        SellerMyOrderListViewModel ListA = null;

        /// <summary>
        /// Orders with Step1 1 and Step2 4; first in SubVMs, so it is the tab at index 0.
        /// </summary>
        SellerMyOrderListViewModel ListB = null;

        /// <summary>
        /// Orders with Step1 5 and Step2 6; at index 1 of SubVMs, the index LoadSubVMs checks when
        /// it restores the selected tab.
        /// </summary>
        SellerMyOrderListViewModel ListC = null;
        /// <summary>
        /// The order ListB, ListC, ListA sets the tab order; only LoadSubVMs assigns it.
        /// </summary>
        public List<SellerMyOrderListViewModel> SubVMs { get; private set; }

        public OrderListViewModel()
        {
            LoadSubVMs();
            // Removing any earlier handler before adding one keeps a single handler per instance,
            // since OnActivate registers the same message again.
            Xamarin.Forms.MessagingCenter.Unsubscribe<SellerMyOrderListViewModel, string>(this, "RefreshCmdAllEcOrderList");
            Xamarin.Forms.MessagingCenter.Subscribe<SellerMyOrderListViewModel, string>(this, "RefreshCmdAllEcOrderList", (sender, i) =>
            {
                foreach (var t in SubVMs)
                {
                    t.RefreshCmd.Execute(null);
                }
            });
        }

        public void LoadSubVMs()
        {
            // ListB doubles as the built-yet marker: all three lists are assigned together, so
            // testing one is enough.
            if (ListB == null)
            {
                ListB = new SellerMyOrderListViewModel()
                {
                    Role = "buy",
                    Step1 = 1,
                    Step2 = 4,
                    Title = "进行中"
                };
                ListC = new SellerMyOrderListViewModel()
                {
                    Role = "buy",
                    Step1 = 5,
                    Step2 = 6,
                    Title = "已完成"
                };
                ListA = new SellerMyOrderListViewModel() { Role = "buy", Step1 = 0, Step2 = 0, Title = "待付款" };
                SubVMs = new List<SellerMyOrderListViewModel> { ListB, ListC, ListA };
                // Raised so the bound tabs pick up the newly built list.
                NotifyOfPropertyChange(() => SubVMs);
            }
            else
            {
                // On later calls the view for this model is located, and if the list at index 1
                // (ListC) is marked selected the TabView is set back to that tab.
                var myTabView = ViewLocator.LocateForModel(this, null, null).FindByName<TabView>("myTabView");
                if (myTabView != null && SubVMs[1].IsSelected)
                {
                    myTabView.SelectedIndex = 1;
                }
            }
        }

        protected override void OnActivate()
        {
            // Runs before base activation, so the lists exist before the page activates.
            LoadSubVMs();
            DependencyService.Get<IDataCollect>().OnPageStart("OrderListView");
            base.OnActivate();
            // Re-registered on each activation; unsubscribing first stops a second handler from
            // being added, which would refresh every list twice per message.
            Xamarin.Forms.MessagingCenter.Unsubscribe<SellerMyOrderListViewModel, string>(this, "RefreshCmdAllEcOrderList");
            Xamarin.Forms.MessagingCenter.Subscribe<SellerMyOrderListViewModel, string>(this, "RefreshCmdAllEcOrderList", (sender, i) =>
            {
                foreach (var t in SubVMs)
                {
                    t.RefreshCmd.Execute(null);
                }
            });
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("OrderListView");
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Selects a tab by index; nothing happens when the view has no myTabView, and the index is
        /// passed through unchecked.
        /// </summary>
        public void GotoTab(int iIndex)
        {
            var myTabView = ViewLocator.LocateForModel(this, null, null).FindByName<TabView>("myTabView");
            if (myTabView != null)
            {
                myTabView.SelectedIndex = iIndex;
            }
        }
    }
}
