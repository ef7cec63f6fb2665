/*
 * Presents a tabbed account page holding three child view models (money, points, bonus) resolved
 * from the container in that order. On activation it switches the tab control to InitIndex and
 * reports a page start to the data-collection service. On deactivation it reports the matching
 * page end.
 */
using AsNum.XFControls;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.PerRequest)]
    public class MoneyCenterViewModel : BaseVM
    {
        public override string Title => "我的帐户";
        public List<ISelectable> SubVMs { get; set; }
        /// <summary>
        /// Tab to open on activation. MyViewModel.ShowMyPointCmd sets it through the "InitIndex"
        /// navigation parameter: 0 money, 1 points, 2 bonus, following the SubVMs order.
        /// </summary>
        public int InitIndex { get; set; }

        public MoneyCenterViewModel(SimpleContainer _container, INavigationService ns)
        {
            container = _container;
            NS = ns;
            var lst = new List<ISelectable>();
            lst.Add(container.GetInstance<MyMoneysViewModel>());
            lst.Add(container.GetInstance<MyPointsViewModel>());
            lst.Add(container.GetInstance<MyBonusViewModel>());
            SubVMs = lst;
            NotifyOfPropertyChange(() => SubVMs);
        }

        protected override void OnActivate()
        {
            GoIndex(InitIndex);
            DependencyService.Get<IDataCollect>().OnPageStart("MoneyCenterView");
            base.OnActivate();
        }

        public void GoIndex(int index)
        {
            // Finds the view for this model and looks up the control named "myTabView". If no such
            // control is found, the call does nothing.
            var tv = ViewLocator.LocateForModel(this, null, null).FindByName<AsNum.XFControls.TabbedView>("myTabView");
            if (tv != null)
            {
                tv.GoIndex(index);
            }
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("MoneyCenterView");
            base.OnDeactivate(close);
        }
    }
}
