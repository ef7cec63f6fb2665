/*
 * Models a shopping cart line that sends quantity changes to the account cart endpoint when a
 * token is present. It also gives store pages a base class that sets the shared root view model's
 * navigation bar visibility when a page is selected. ShoppingCartItem takes its prices and totals
 * from its EcDto.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Caliburn.Micro;
using TalroVia.ViewModels;

namespace TalroVia
{
    public class ShoppingCartItem : PropertyChangedBase
    {
        bool _checked;
        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; NotifyOfPropertyChange(() => Checked); }
        }
        uint _count;
        public uint Count
        {
            get { return _count; }
            set
            {
                // The remote update needs an existing count, so the first assignment from zero is
                // only stored locally.
                if (_count > 0 && Data.IsSku && !string.IsNullOrEmpty(App.CurApp.Token))
                {
                    var api = new AppClient.LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token);

                    // Qty is written before the call so the sent DTO carries the new quantity, and
                    // FreePost then reads this value.
                    Data.Qty = (int)value;

                    api.Do<string>("api/Account/UpdateCartItem", false, Data);
                }

                _count = value;
                NotifyOfPropertyChange(() => Count);
            }
        }

        public double PostPrice
        {
            get { return Data.Price; }
        }

        public int FreePost
        {
            get { return Data.Qty; }
        }

        public Service.Entity.EcDto Data { get; set; }

        /// <summary>
        ///     IsNormal ? Data.Price : Data.PromotionalPrice
        /// </summary>
        public double Amount
        {
            // Example: with IsNormal true, Price 2.5 and Count 4 give 10.
            get { return Data.IsNormal ? Data.Price * Count : Data.PromotionalPrice * Count; }
        }

        public override void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            base.NotifyOfPropertyChange(propertyName);
        }
    }

    public abstract class StoreBaseVM<T> : MyPageVM<T> where T : new()
    {
        protected virtual bool ShowNavigationBar
        {
            get { return this.IsNavBar; }
        }

        protected override Task OnSelected()
        {
            // This runs on every selection, so the page that is currently active decides whether
            // the bar is shown.
            IoC.Get<EcRootViewModel>().ShowNavigationBar = ShowNavigationBar;
            return Task.FromResult<object>(null);
        }
    }
}
