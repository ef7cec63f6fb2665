/*
 * Hosts the seller's order screen as two tabbed sub-lists of SellerMyOrderListViewModel and keeps
 * them refreshed. The sub-lists are created only on the first activation. Later activations
 * reselect the second tab if it was selected. While active, the screen listens for two
 * MessagingCenter messages, one from a sub-list and one from ExpressViewModel, and each refreshes
 * every sub-list. Page start and end are reported to IDataCollect.
 */
using AsNum.XFControls;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using TalroVia.Services;
using TalroVia.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Multiple)]
    public class SellerOrderListViewModel : BaseVM<EcDto>
    {
        public override string Title
        {
            get
            {
                return "我的交易";
            }
        }

        SellerMyOrderListViewModel ListA;
        SellerMyOrderListViewModel ListB;


        public List<SellerMyOrderListViewModel> SubVMs { get; private set; }


        

        protected override void OnActivate()
        {
            // A null ListA marks the first activation, when both sub-lists and SubVMs are built.
            // SubVMs keeps tab order, with ListA at index 0 and ListB at 1.
            if (null == ListA)
            {
                this.ListA = IoC.Get<SellerMyOrderListViewModel>();
                this.ListB = new SellerMyOrderListViewModel { Step1 = EcOrderState.WatingToProcess, Step2 = EcOrderState.Processed, Title = "已完成" };
                this.SubVMs = new List<SellerMyOrderListViewModel> { this.ListA, this.ListB };
                this.NotifyOfPropertyChange(() => this.SubVMs);
            }
            else
            {
                // On a return visit, the view's TabView is looked up by name and moved back to
                // index 1 when the second sub-list reports IsSelected.
                var tab = ViewLocator.LocateForModel(this, null, null).FindByName<TabView>("myTabView");
                if (null != tab && this.SubVMs[1].IsSelected)
                {
                    tab.SelectedIndex = 1;

                }
            }
            DependencyService.Get<IDataCollect>().OnPageStart(nameof(SellerOrderListView));

            base.OnActivate();
            // Each subscription is removed before it is added. OnActivate runs on every
            // activation, so without this, duplicate handlers would stack and refresh the lists
            // several times.
            MessagingCenter
                .Unsubscribe<SellerMyOrderListViewModel, string>(this,
                    "RefreshCmdAllEcOrderList");
            MessagingCenter
           .Subscribe<SellerMyOrderListViewModel, string>(this,
                "RefreshCmdAllEcOrderList", (sender, i) =>
                {
                    foreach (var item in this.SubVMs)
                    {
                        item.RefreshCmd.Execute(null);
                    }
                });
            MessagingCenter.Unsubscribe<ExpressViewModel, string>(this, ExpressViewModel.Refresh_MESSAGE_KEY);
            MessagingCenter
            .Subscribe<ExpressViewModel, string>(this,
                ExpressViewModel.Refresh_MESSAGE_KEY, (sender, i) =>
                {
                    foreach (var item in this.SubVMs)
                    {
                        item.RefreshCmd.Execute(null);
                    }
                    // After the refresh, the screen goes back and then navigates to this view
                    // model again; neither call is awaited.
                    IoC.Get<INavigationService>().GoBackAsync();
                    
                    IoC.Get<INavigationService>().NavigateToViewModelAsync<SellerOrderListViewModel>();
                });
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd(nameof(SellerOrderListView));
            // A closed list no longer answers the refresh messages; a new one subscribes again.
            if (close)
            {
                MessagingCenter.Unsubscribe<SellerMyOrderListViewModel, string>(this, "RefreshCmdAllEcOrderList");
                MessagingCenter.Unsubscribe<ExpressViewModel, string>(this, ExpressViewModel.Refresh_MESSAGE_KEY);
            }
            base.OnDeactivate(close);
        }

        /// <summary>
        /// With two sub-lists, 0 and 1 are the tabs. Nothing happens when the view has no TabView
        /// named myTabView.
        /// </summary>
        public void GotoTab(int iIndex)
        {
            var tab = ViewLocator.LocateForModel(this, null, null).FindByName<TabView>("myTabView");
            if (null != tab)
            {
                tab.SelectedIndex = iIndex;

            }
        }
    }
}
