/*
 * Syncs the shared shopping cart with the server when the cart popup is activated. If a token
 * exists, a background task fetches the account's cart once per cart. It then uploads local SKU
 * items the server does not yet hold, and finally raises CanPay so bound views check it again.
 * Page start and end are reported to IDataCollect.
 */
using AppClient.Exceptions;
using Caliburn.Micro;
using Newtonsoft.Json;
using TalroVia.Service.Entity;
using TalroVia.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Multiple)]
    public class ShoppingCartPopupViewModel : BaseVM
    {

        public readonly static string MESSAGE_KEY_AddToCart = "ADDTOCART";

        /// <summary>
        /// This always reads ShoppingCart.Instance.Value, so every instance of this view model
        /// works on the same cart.
        /// </summary>
        public ShoppingCart Cart { get { return ShoppingCart.Instance.Value; } }


        protected override void OnActivate()
        {
            // The task is not awaited: tracking and base.OnActivate run at once, and the cart
            // updates arrive later.
            Task.Run(async () =>
            {
                // GetedFromServer keeps the fetch to once. An empty Item1 is taken as success, and
                // a failed fetch leaves the flag false so a later activation tries again.
                if (!Cart.GetedFromServer && !string.IsNullOrEmpty(App.CurApp.Token))
                {
                    var apiClient = new AppClient.ApiBase(App.CurApp.baseUrl, App.CurApp.Token);

                    var response = await apiClient.Do<IEnumerable<EcDto>>("api/Account/GetMyCarts");

                    if (string.IsNullOrEmpty(response.Item1))
                    {
                        //从服务器获取购物车成功
                        this.Cart.GetedFromServer = true;
                        App.CurApp.MyCarts = response.Item2;
                        MessagingCenter.Send(this, MESSAGE_KEY_AddToCart, App.CurApp.MyCarts);
                    }
                }
                // Without a token nothing is fetched or uploaded, but CanPay is still raised
                // below.
                if (!string.IsNullOrEmpty(App.CurApp.Token))
                {
                    //将部分客户端的商品添加到服务器
                    if (this.Cart.Datas != null)
                        foreach (var i in this.Cart.Datas.Where(o => o.Data.IsSku))
                        {
                            //没添加过
                            if (App.CurApp.MyCarts == null || !App.CurApp.MyCarts.Contains(i.Data))
                            {
                                var apiClient = new AppClient.LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token);

                                // Only an item the server took is added to MyCarts, so a failed
                                // one is uploaded again next time.
                                var response = await apiClient.Do<string>("api/Account/AddCartItem", false, i.Data);

                                if (string.IsNullOrEmpty(response.Item1))
                                    App.CurApp.MyCarts = (App.CurApp.MyCarts ?? Enumerable.Empty<EcDto>()).Concat(new[] { i.Data }).ToList();
                            }
                        }
                }
                this.Cart.NotifyOfPropertyChange(() => this.Cart.CanPay);
            });
            DependencyService.Get<IDataCollect>().OnPageStart("ShoppingCartPopupView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("ShoppingCartPopupView");
            base.OnDeactivate(close);
        }
    }
}
