/*
 * Holds the sub view models shown as tabs, currently one MyOrdersViewModel from the container, and
 * switches the visible tab on request. The constructor subscribes to an int message under
 * InitIndex_Key. GoIndex finds the TabbedView named myTabView in this model's view, moves it to
 * the index, then broadcasts MESSAGE_KEY.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using AsNum.XFControls;
using Xamarin.Forms;
using TalroVia.Service.Entity;


namespace TalroVia.ViewModels
{
    //订单中心
    [Regist(InstanceMode.Singleton)]
    public class OrderCenterViewModel : StoreBaseVM<EcDto>
    {
        public const string InitIndex_Key = "Go_InitIndex";

        public static readonly string MESSAGE_KEY = "forceListRefreshCmd";

        public override string Title { get { return "我的快递"; } }
        public override char Icon => '\uF2B7';
        public string TabName { get { return "快递"; } }
        public char TabIcon { get { return '\uF2B7'; } }
        public int InitIndex { get; set; }
        public List<ListBase<OrderEx>> SubVMs { get; set; }

        public OrderCenterViewModel(SimpleContainer _container)
        {
            container = _container;
            SubVMs = new List<ListBase<OrderEx>> { container.GetInstance<MyOrdersViewModel>() };

            // Any BaseVM sender publishing an int under InitIndex_Key runs GoIndex with that int.
            MessagingCenter.Subscribe<BaseVM, int>(this, InitIndex_Key, (sender, i) =>
            {
                GoIndex(i);
            });
        }

        public void LoadSubVMs()
        {
            // Rebuilds the list only when empty, and raises change notification so bound views
            // pick up the new list.
            if (SubVMs.Count <= 0)
            {
                SubVMs = new List<ListBase<OrderEx>> { container.GetInstance<MyOrdersViewModel>() };
                NotifyOfPropertyChange(() => SubVMs);
            }
        }

        public void GoIndex(int index)
        {
            var tabview = ViewLocator.LocateForModel(this, null, null).FindByName<TabbedView>("myTabView");
            // If the located view has no myTabView, nothing changes and no refresh message is
            // sent.
            if (tabview != null)
            {
                tabview.GoIndex(index);
                // Subscribers to MESSAGE_KEY receive this view model as sender and the constant 1.
                MessagingCenter.Send(this, MESSAGE_KEY, 1);
            }
        }
    }
}
