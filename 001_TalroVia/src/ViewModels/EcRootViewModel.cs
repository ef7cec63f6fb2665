/*
 * Hosts the store's two tabs, the home and shopping cart singletons taken from IoC, and holds the
 * selected one for binding. GotoAppHomeCmd selects the first tab, clears the cart's selection and
 * pops navigation to the root page; on activation, each tab already marked selected has its
 * SelectedCommand run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Caliburn.Micro;
using TalroVia.Service.Entity;
using TalroVia.Views;
using AsNum.XFControls;
using Caliburn.Micro.Xamarin.Forms;
using Xamarin.Forms;
using TalroVia.Services;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Singleton)]
    public class EcRootViewModel : BaseVM<EcDto>
    {
        private bool _ShowNavigationBar;
        public override string Title => "Root";
        public List<StoreBaseVM<EcDto>> Datas { get; }
        public StoreBaseVM<EcDto> SelectedVM { get; set; }
        public bool ShowNavigationBar
        {
            get => _ShowNavigationBar;
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _ShowNavigationBar = value;
                NotifyOfPropertyChange(() => ShowNavigationBar);
            }
        }
        public int ShoppingCartCount { get; set; }
        public ICommand GotoAppHomeCmd { get; }

        public EcRootViewModel()
        {
            Datas = new List<StoreBaseVM<EcDto>>()
            {
                IoC.Get<EcHomeViewModel>(),
                IoC.Get<ShoppingCartViewModel>(),
            };
            GotoAppHomeCmd = new Command(async () =>
            {
                SelectedVM = Datas.FirstOrDefault();
                NotifyOfPropertyChange(() => SelectedVM);
                // Index 1 is the shopping cart, given the list order above.
                Datas[1].IsSelected = false;
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync();
            });
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Lets a tab that stayed selected rerun its selection command each time this root is
            // activated.
            foreach (var v in Datas)
            {
                if (v != null && v.IsSelected)
                {
                    ((ISelectable)v).SelectedCommand.Execute(null);
                }
            }
        }

    }
}
