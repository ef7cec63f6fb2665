/*
 * Cart tab that syncs the local cart with the server on a background task every time the tab is
 * selected. With a login token, the server cart is fetched until one fetch succeeds
 * (GetedFromServer), stored in App.CurApp.MyCarts and broadcast under MESSAGE_KEY_AddToCart. Then
 * each local SKU item not yet in MyCarts is posted to the server. Last, a CanPay change is raised
 * on the cart so the UI refreshes.
 */
using AppClient;
using Caliburn.Micro;
using TalroVia.Service.Entity;
using TalroVia.Services;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Singleton)]
    public class ShoppingCartViewModel : StoreBaseVM<EcDto>
    {
        /// <summary>
        /// Message key; the payload is the server cart list.
        /// </summary>
        public static readonly string MESSAGE_KEY_AddToCart = "ADDTOCART";
        public override string Title => "购物车";
        public override char Icon => '\uF07A';
        public string TabName => "购物车";
        public char TabIcon => '\uF07A';

        /// <summary>
        /// Cart state comes from ShoppingCart.Instance and lives outside this view model.
        /// </summary>
        public ShoppingCart Cart => ShoppingCart.Instance.Value;

        public void RunSelect()
        {
            // Not awaited: OnSelected returns before the sync finishes, and the work runs off the
            // calling thread.
            Task.Run(async () =>
            {
                // A failed fetch leaves GetedFromServer false, so the next tab selection tries
                // again; with no login token the fetch is skipped.
                if (!Cart.GetedFromServer && !string.IsNullOrEmpty(App.CurApp.Token))
                {
                    var tok = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<System.Collections.Generic.IEnumerable<EcDto>>(
                        "api/Account/GetMyCarts");
                    if (string.IsNullOrEmpty(tok.Item1))
                    {
                        Cart.GetedFromServer = true;
                        App.CurApp.MyCarts = tok.Item2;
                        MessagingCenter.Send<ShoppingCartViewModel, System.Collections.Generic.IEnumerable<EcDto>>(this, MESSAGE_KEY_AddToCart, App.CurApp.MyCarts);
                    }

                }

                if (!string.IsNullOrEmpty(App.CurApp.Token))
                {
                    if (Cart.Datas != null)
                    {
                        // Only entries whose Data is a SKU are posted.
                        var skus = Cart.Datas.Where(o => o.Data.IsSku);
                        foreach (var sku in skus)
                        {
                            // Contains compares by EcDto equality, so an item counts as already on
                            // the server only when MyCarts holds an equal object.
                            if (App.CurApp.MyCarts == null || (App.CurApp.MyCarts != null && !App.CurApp.MyCarts.Contains(sku.Data)))
                            {
                                var added = await new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>(
                                        "api/Account/AddCartItem", false, sku.Data);
                                // MyCarts is extended right after each add the server took, so
                                // selecting the tab again does not post the same item a second
                                // time, and a failed one is posted again.
                                if (string.IsNullOrEmpty(added.Item1))
                                    App.CurApp.MyCarts = (App.CurApp.MyCarts ?? Enumerable.Empty<EcDto>()).Concat(new[] { sku.Data }).ToList();
                            }
                        }
                    }
                }

                // Raised every time, even when nothing was synced.
                Cart.NotifyOfPropertyChange(() => Cart.CanPay); //--強制刷新UI
            });
        }
        protected override Task OnSelected()
        {
            // The sync starts before page start is reported and before base selection runs.
            RunSelect();
            DependencyService.Get<IDataCollect>().OnPageStart("ShoppingCartView");
            return base.OnSelected();
        }

        protected override Task OnUnselected()
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("ShoppingCartView");
            return base.OnUnselected();
        }
    }
}
