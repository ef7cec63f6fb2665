using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// The app's main page: one tab each for home, parcels, shop orders and the user.
    /// </summary>
    [Regist(InstanceMode.Singleton)]
    public class RootViewModel : BaseVM
    {
        public override string Title => "拜托啦师傅";

        public List<BaseVM> Datas { get; }

        BaseVM _selectedVM;
        /// <summary>
        /// Each newly shown tab is announced by its Title on "RootViewModel_GoIndex", so a tab can
        /// reload itself when it is shown (MyViewModel waits for "我的信息").
        /// </summary>
        public BaseVM SelectedVM
        {
            get { return _selectedVM; }
            set
            {
                if (_selectedVM == value)
                    return;
                _selectedVM = value;
                NotifyOfPropertyChange(() => SelectedVM);
                if (value != null)
                    MessagingCenter.Send<BaseVM, string>(this, "RootViewModel_GoIndex", value.Title);
            }
        }

        public RootViewModel()
        {
            Datas = new List<BaseVM>
            {
                IoC.Get<HomeViewModel>(),
                IoC.Get<OrderCenterViewModel>(),
                IoC.Get<OrderListViewModel>(),
                IoC.Get<MyViewModel>(),
            };
        }

        public void GoIndex(int index)
        {
            SelectedVM = Datas[index];
        }

        /// <summary>
        /// Resumes what a login interrupted: 4 (a room was just rented) shows the user's tab;
        /// 5, 8 and 9 resume the home page's send, receive and distribute actions.
        /// </summary>
        public void LoginGoto()
        {
            if (App.CurApp.GotoFlag == 4)
            {
                App.CurApp.GotoFlag = 0;
                App.CurApp.ReturnFlag = 0;
                GoIndex(Datas.FindIndex(d => d is MyViewModel));
            }
            else
            {
                GoIndex(0);
                Datas.OfType<HomeViewModel>().First().LoginGoto();
            }
        }

        /// <summary>
        /// Called once the stored token is removed: the user carries on as a guest on the home tab.
        /// </summary>
        public void Logout()
        {
            App.CurApp.Token = null;
            App.CurApp.MyCarts = null;
            PropertiesHelper.Save(App.CurApp);
            GoIndex(0);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // The screen width is known by now, so the shop's quick entries can be sized.
            MessagingCenter.Send(this, "RefreshIcons", "");
        }
    }
}
