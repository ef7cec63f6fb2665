/*
 * Holds the app-wide shopping cart as one flat bindable list in which each shop has a header row
 * followed by its goods rows, linked by Data.Code, and derives counts, totals and delivery fees
 * from the checked goods rows on each read. Goods arrive through MessagingCenter messages that
 * call AddToCart. AddToCart creates or reuses the shop row, inserts the goods row, wires its
 * PropertyChanged to T_PropertyChanged and, when signed in, mirrors the change to the server.
 * T_PropertyChanged recomputes a shop row's remaining amount to free delivery and its postage from
 * that shop's checked goods, and Notify then refreshes every derived total. Checkout paths (the
 * commit command, the post-login message and re-paying a past order) reset share state, ask the
 * server to clear the share rate and open the order page with the chosen rows.
 */
using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using TalroVia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TalroVia
{
    /// <summary>
    /// Each constructed instance registers its own MessagingCenter subscriptions against itself in
    /// the constructor, so every instance receives the same messages.
    /// </summary>
    public class ShoppingCart : PropertyChangedBase
    {
        /// <summary>
        /// Set to true once the server cart list has been fetched successfully inside AddToCart's
        /// background task.
        /// </summary>
        public bool GetedFromServer { get; set; }

        //计算总数量
        public int GoodsCount
        {
            // Counts checked goods rows, not units: two checked rows with Count 2 and 3 give 2.
            // AddToCart compares this against App.CurApp.CartsMaxCount, so unchecked rows do not
            // count toward the cap.
            get
            {
                return Datas.Where(d => d.Checked && d.Data.IsSku).Count();
            }
        }

        /// <summary>
        /// Sums units over checked goods rows; the same two rows with Count 2 and 3 give 5.
        /// </summary>
        public long TotalCount
        {
            get
            {
                return Datas.Where(d => d.Checked && d.Data.IsSku).Sum(d => d.Count);
            }
        }

        /// <summary>
        /// Uses the list price for normal goods and the promotional price otherwise, times Count; a
        /// non-normal row with Price 10, PromotionalPrice 8 and Count 3 adds 24. The IsSku filter
        /// leaves shop rows out, so no postage is included.
        /// </summary>
        public double BaseAmount
        {
            get
            {
                return
                Datas.Where(d => d.Checked && d.Data.IsSku)
                    .Sum(d => (d.Data.IsNormal ? d.Data.Price : d.Data.PromotionalPrice) * d.Count);
            }
        }

        /// <summary>
        /// Goods total plus postage, where the goods part sums each row's Amount rather than the
        /// price choice BaseAmount makes.
        /// </summary>
        public double AmountWithDeliveryFee
        {
            get
            {
                var itemList = Datas.Where(d => d.Checked && d.Data.IsSku);
                var nomalTotal = itemList.Sum(d => d.Amount);

                var shopList = Datas.Where(d => d.Data.IsShop);
                var postTotal = 0.0;
                // A shop's Price is added only when at least one checked goods row carries its
                // Code, so a shop whose goods are all unchecked adds nothing; once
                // T_PropertyChanged has set that Price to 0 for free delivery, it adds nothing
                // either.
                foreach (var shop in shopList)
                {
                    if (itemList.Any(d => d.Data.Code == shop.Data.Code))
                        postTotal += shop.Data.Price;
                }
                return nomalTotal + postTotal;
            }
        }

        /// <summary>
        /// True as soon as one goods row is checked; shop rows alone do not enable payment.
        /// </summary>
        public bool CanPay
        {
            get { return Datas.Any(d => d.Checked && d.Data.IsSku); }
        }

        /// <summary>
        /// Rows sit as a shop header followed by its goods, and every lookup of a shop relies on
        /// the shop row sharing Data.Code with its goods.
        /// </summary>
        public ObservableCollection<ShoppingCartItem> Datas { get; set; } = new ObservableCollection<ShoppingCartItem>();

        public ICommand CheckAllCmd { get; }

        public ICommand GotoShopCmd { get; }

        public ICommand ShowDetailCmd { get; }

        public ICommand RemoveCmd { get; }

        public ICommand CommitOrderCmd { get; }

        /// <summary>
        /// Must run after a goods row has left Datas: if no non-shop row with its Code remains, the
        /// shop header is removed too, otherwise the shop's postage is recomputed. Calling it
        /// before the removal would still count the removed row.
        /// </summary>
        private void UpdateShop(ShoppingCartItem o)
        {
            if (!Datas.Any(g => !g.Data.IsShop && g.Data.Code.Equals(o.Data.Code)))
            {
                var shop1 = Datas.ToList().Find(item => item.Data.IsShop && item.Data.Code.Equals(o.Data.Code));

                Datas.Remove(shop1);
            }
            else
            {
                // The shop row is rebuilt from the checked goods that are left.
                T_PropertyChanged(o, null);
            }
        }

        public ShoppingCart()
        {
            // The parameter must be a bool, the new check state, or the cast throws. Shop rows are
            // set too, and each row is notified so its binding and any T_PropertyChanged handler
            // wired in AddToCart pick up the change.
            CheckAllCmd = new Command(isCheckAll =>
                                        {
                                            var check = (bool)isCheckAll;
                                            foreach (var d in Datas)
                                            {
                                                d.Checked = check;
                                                d.NotifyOfPropertyChange(() => d.Checked);
                                            }
                                        });

            // Both navigation commands expect a ShoppingCartItem parameter and pass its Data to
            // the target page.
            GotoShopCmd = new Command(o =>
                                        {
                                            var ec = (o as ShoppingCartItem).Data;
                                            IoC.Get<INavigationService>().For<ShopViewModel>().WithParam(s => s.ShopOrGoods, ec).Navigate(true);
                                        });

            // Removes the row locally first, then, if signed in, asks the server to delete the
            // same Id. UpdateShop and Notify run after the awaited call, so the shop row and
            // totals catch up once the request returns.
            RemoveCmd = new Command(async o =>
                                   {
                                       Datas.Remove((ShoppingCartItem)o);

                                       if (!string.IsNullOrEmpty(App.CurApp.Token))
                                       {
                                           var client = new ApiBase(App.CurApp.baseUrl, App.CurApp.Token);
                                           var list = new List<string>();
                                           list.Add(((ShoppingCartItem)o).Data.Id);

                                           await client.Do<string>($"api/Account/DeleteCartItems?sIdList={((ShoppingCartItem)o).Data.Id}");
                                       }

                                       UpdateShop((ShoppingCartItem)o);
                                       Notify();
                                   });

            ShowDetailCmd = new Command(o =>
                                        {
                                            var ec = (o as ShoppingCartItem).Data;
                                            IoC.Get<INavigationService>().For<GoodsViewModel>().WithParam(g => g.Model, ec).Navigate(true);
                                        });

            CommitOrderCmd = new Command(() =>
                                        {
                                            // The buy_type event is logged with the cart as its
                                            // source before the sign-in test, so it is recorded
                                            // either way.
                                            var properties = new Dictionary<string, string> { { "type", "ShoppingCart" } };

                                            DependencyService.Get<Services.IDataCollect>().OnEvent(
                                                "buy_type", properties);

                                            // Without a token the flags are set before
                                            // ExecuteSetting is called; after sign-in, the
                                            // LoginGoto message resets them to 0 and finishes the
                                            // same checkout.
                                            if (string.IsNullOrEmpty(App.CurApp.Token))
                                            {
                                                App.CurApp.ReturnFlag = 2;
                                                App.CurApp.GotoFlag = 6;
                                                App.CurApp.ExecuteSetting("登录");
                                            }
                                            else
                                            {
                                                var command = IoC.Get<CommitOrderViewModel>();
                                                // An empty Id marks a new order. DoRePay sets it to
                                                // the past order's Id instead.
                                                command.Model.Id = "";
                                                // Share flags and rate are cleared locally and on
                                                // the server before each checkout; the same steps
                                                // appear in DoRePay and LoginGoto.
                                                App.CurApp.WXShareFlag = false;
                                                App.CurApp.QQShareFlag = false;
                                                App.CurApp.WeiBoShareFlag = false;
                                                App.CurApp.ShareRate = 0;

                                                new AppClient.ApiBase(App.CurApp.baseUrl, App.CurApp.Token).
                                                    Do<string>(
                                                    string.Format("api/Account/ClearShareRate"));

                                                // Only checked rows with a nonzero Count reach the
                                                // order page; checked shop rows, whose Count is 1,
                                                // travel along with their goods.
                                                IoC.Get<INavigationService>()
                                                 .For<CommitOrderViewModel>()
                                                 .WithParam(vm => vm.Datas, Datas.Where(d => d.Checked && d.Count != 0))
                                                 .Navigate(true);
                                            }
                                        });

            // Single-item adds from the goods list and goods detail pages use the default flag, so
            // each shows the success toast.
            MessagingCenter.Subscribe<GoodsListViewModel, EcDto>(this, GoodsListViewModel.MESSAGE_KEY_AddToCart,
                                                                                            (sender, data) =>
                                                            {
                                                                AddToCart(data);
                                                            });
            MessagingCenter.Subscribe<GoodsViewModel, EcDto>(this, GoodsViewModel.MESSAGE_KEY_AddToCart,
                                                                                            (sender, data) =>
                                                            {
                                                                AddToCart(data);
                                                            });
            // Removes the rows of ordered items, then tells the server in one request. Each id
            // joins the comma-separated list even when no local row matches; ids a and b give a,b,
            // which is trimmed to a,b.
            MessagingCenter.Subscribe<CommitOrderViewModel, IEnumerable<string>>(this, CommitOrderViewModel.MESSAGE_KEY_RemoveCart,
                                (sender, data) =>
                                {
                                    var itemIds = "";
                                    foreach (var itemId in data)
                                    {
                                        var sItem = Datas.FirstOrDefault(d => itemId == d.Data.Id);
                                        if (sItem != null)
                                        {
                                            Datas.Remove(sItem);
                                            UpdateShop(sItem);
                                        }

                                        itemIds += itemId + ",";
                                    }

                                    // With no ids the string stays empty and is not trimmed, and
                                    // the signed-in request below is still sent with an empty
                                    // list.
                                    if (itemIds.Length > 0)
                                        itemIds = itemIds.Substring(0, itemIds.Length - 1);
                                    if (!string.IsNullOrEmpty(App.CurApp.Token))
                                    {
                                        new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>($"api/Account/DeleteCartItems?sIdList={itemIds}");
                                    }

                                    Notify();
                                });
            // Sent after sign-in to resume the checkout that CommitOrderCmd started.
            MessagingCenter.Subscribe<LoginViewModel, string>(this, LoginViewModel.MESSAGE_KEY_LoginGoto, (s, p) =>
            {
                LoginGoto();
            });

            // These batch subscriptions reuse the same key with an IEnumerable<EcDto> payload;
            // MessagingCenter tells them apart from the single-item ones by sender and argument
            // types. Flag 1 suppresses the per-item toast, and the loop stops at the first add
            // refused because the cart is full.
            MessagingCenter.Subscribe<ShoppingCartPopupViewModel, IEnumerable<EcDto>>(this, GoodsListViewModel.MESSAGE_KEY_AddToCart,
                                                            (sender, datas) =>
                                                            {
                                                                foreach (var data in datas)
                                                                    if (!AddToCart(data, 1)) break;
                                                            });

            MessagingCenter.Subscribe<ShoppingCartViewModel, IEnumerable<EcDto>>(this, GoodsListViewModel.MESSAGE_KEY_AddToCart,
                                                            (sender, datas) =>
                                                            {
                                                                foreach (var data in datas)
                                                                    if (!AddToCart(data, 1)) break;
                                                            });

            MessagingCenter.Subscribe<SellerMyOrderListViewModel, IEnumerable<EcDto>>(this, GoodsListViewModel.MESSAGE_KEY_AddToCart,
                                                                (sender, datas) =>
                                                                {
                                                                    foreach (var data in datas)
                                                                        if (!AddToCart(data, 1)) break;
                                                                });

            // Leaves the current page before opening the goods detail page for the item.
            MessagingCenter.Subscribe<SellerMyOrderListViewModel, EcDto>(this, "GoGoodsDetail",
                                                                (s, p) =>
                                                                {
                                                                    IoC.Get<INavigationService>().GoBackAsync(true);
                                                                    IoC.Get<INavigationService>()
                                                                    .For<GoodsViewModel>()
                                                                    .WithParam(g => g.Model, p)
                                                                    .Navigate(true);
                                                                });

            // Leaves the current page, then rebuilds the past order in DoRePay.
            MessagingCenter.Subscribe<SellerMyOrderListViewModel, EcDto>(this, "RePay",
                                                                (s, p) =>
                                                                {
                                                                    IoC.Get<INavigationService>().GoBackAsync(true);
                                                                    DoRePay(p);
                                                                });

            // Raised once so bindings read CanPay when the cart is created.
            NotifyOfPropertyChange(() => CanPay);
        }


        /// <summary>
        /// Builds a standalone list for a past order instead of touching Datas: one shop row cloned
        /// from the order, then one checked row per detail. data.Details must hold at least one
        /// entry, since First() throws on an empty sequence; the shop's postage and free-delivery
        /// threshold come from that first detail.
        /// </summary>
        void DoRePay(EcDto data)
        {
            var sc = new List<ShoppingCartItem>();
            var shop = DataHelper.Clone(data);
            // Setting Code to the order Title here and on each goods row groups them under one
            // shop; the Id suffix keeps the shop row's Id apart from the order's.
            shop.Code = data.Title;
            shop.Id += "shop";
            shop.IsShop = true;
            shop.Price = data.Details.First().Price0;
            shop.Price0 = shop.Price;
            shop.Qty = (int)data.Details.First().FreePost;
            shop.Loc = shop.Loc2;

            var scShop = new ShoppingCartItem() { Checked = true, Count = 1, Data = shop };
            sc.Add(scShop);

            foreach (var goods in data.Details)
            {
                goods.Code = data.Title;
                // Each goods row gets a one-entry Items map, keyed by an empty string, that holds
                // its Unit.
                goods.Items = new Dictionary<string, string>();
                goods.Items.Add("", goods.Unit);

                // Same threshold arithmetic as AddToCart: FreePost 100 with goods 30 x 2 and then
                // 20 x 3 leaves 40 and then -20, clamped to 0 with postage dropped because
                // FreePost is not negative.
                shop.Qty -= (int)(goods.Price * goods.Qty);
                if (shop.Qty <= 0)
                {
                    shop.Qty = 0;
                    if (data.Details.First().FreePost >= 0)
                        shop.Price = 0;
                }


                var scGoods = new ShoppingCartItem() { Checked = true, Count = (uint)goods.Qty, Data = goods };

                sc.Add(scGoods);
            }

            // The order's Id, description, address, name and phone go into the shared
            // CommitOrderViewModel before navigation, so the order page opens prefilled.
            IoC.Get<CommitOrderViewModel>().Model.Id = data.Id;
            IoC.Get<CommitOrderViewModel>().Model.Desc = data.Desc;
            IoC.Get<CommitOrderViewModel>().Model.Loc = data.Loc;
            IoC.Get<CommitOrderViewModel>().Model.Name = data.Name;
            IoC.Get<CommitOrderViewModel>().Model.Tel = data.Tel;

            App.CurApp.WXShareFlag = false;
            App.CurApp.QQShareFlag = false;
            App.CurApp.WeiBoShareFlag = false;
            App.CurApp.ShareRate = 0;

            new AppClient.ApiBase(App.CurApp.baseUrl, App.CurApp.Token).
                Do<string>(
                string.Format("api/Account/ClearShareRate"));

            IoC.Get<INavigationService>().For<CommitOrderViewModel>().WithParam(vm => vm.Datas, sc).Navigate(true);
        }

        /// <summary>
        /// Returns false only when a new item would exceed the cap, and batch callers stop there.
        /// Flag 0 shows the success toast; 1 is used for batch adds and for merging the server
        /// cart, which stay silent. An item already present by Id only has its Count raised.
        /// </summary>
        private bool AddToCart(EcDto data, int flag = 0)
        {
            ShoppingCartItem fdata = Datas.ToList().Find(o => o.Data.Id == data.Id);
            if (fdata == null)
            {
                // The cap counts only checked goods rows, through GoodsCount.
                if (GoodsCount >= App.CurApp.CartsMaxCount)
                {
                    DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("购物车已满，请您整理后再试！");
                    return false;
                }

                // Existing shop: its postage is reset to Price0 and the new goods' list amount is
                // subtracted from the remaining threshold. The goods row goes directly after the
                // shop row, ahead of that shop's older goods.
                if (Datas.Any(g => g.Data.IsShop && g.Data.Code.Equals(data.Code)))
                {
                    var shop = Datas.ToList().Find(item => item.Data.IsShop && item.Data.Code.Equals(data.Code));
                    shop.Data.Price = shop.Data.Price0;
                    // A first estimate from the list price; T_PropertyChanged below rebuilds it
                    // from the amounts actually charged.
                    shop.Data.Qty -= (int)(data.Price * data.Qty);
                    if (shop.Data.Qty <= 0)
                    {
                        shop.Data.Qty = 0;
                        shop.Data.Price = 0;
                    }

                    shop.NotifyOfPropertyChange(() => shop.PostPrice);
                    shop.NotifyOfPropertyChange(() => shop.FreePost);

                    var index = Datas.IndexOf(shop);
                    // Clearing IsShop keeps the incoming object from matching later shop lookups
                    // by Code.
                    data.IsShop = false;

                    var scData = new ShoppingCartItem() { Checked = true, Count = (uint)data.Qty, Data = data };
                    Datas.Insert(index + 1, scData);

                    // Wiring PropertyChanged makes later Checked or Count changes rerun the shop
                    // calculation; the direct call applies it now.
                    scData.PropertyChanged += T_PropertyChanged;
                    T_PropertyChanged(scData, null);
                }
                else
                {
                    // New shop: the header row is built from the goods itself, with Qty starting
                    // at FreePost as the amount still needed for free delivery. With FreePost 99,
                    // Price 30 and Qty 2 it drops to 39 and keeps postage Price0; at 0 or below
                    // the postage becomes 0, and T_PropertyChanged then recomputes both from
                    // Amount and the FreePost sign test.
                    var shop = DataHelper.Clone(data);
                    shop.Title = shop.Code;
                    shop.Id += "shop";
                    shop.IsShop = true;
                    shop.Price = shop.Price0;
                    shop.Qty = (int)shop.FreePost;

                    shop.Qty -= (int)(data.Price * data.Qty);
                    if (shop.Qty <= 0)
                    {
                        shop.Qty = 0;
                        shop.Price = 0;
                    }

                    var scShop = new ShoppingCartItem() { Checked = true, Count = 1, Data = shop };

                    // The shop row is appended before its goods row so that it heads the group.
                    Datas.Add(scShop);

                    data.IsShop = false;

                    var scData = new ShoppingCartItem() { Checked = true, Count = (uint)data.Qty, Data = data };

                    Datas.Add(scData);

                    scData.PropertyChanged += T_PropertyChanged;
                    T_PropertyChanged(scData, null);
                }

                // The server is told only when signed in and only about entries not already in
                // MyCarts. Entries loaded from MyCarts below are skipped by this test, so they are
                // not posted back. The rows are merged on the main thread, as they are bound.
                if (!string.IsNullOrEmpty(App.CurApp.Token) && (App.CurApp.MyCarts == null || App.CurApp.MyCarts != null && !App.CurApp.MyCarts.Contains(data)))
                {
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        // The add request is issued first; the local MyCarts list is then
                        // extended, or fetched in full when none is held yet.
                        var client = new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token);
                        client.Do<string>("api/Account/AddCartItem", false, data);
                        if (App.CurApp.MyCarts != null)
                            App.CurApp.MyCarts = App.CurApp.MyCarts.Concat(new[] { data }).ToList();
                        else
                        {
                            var res = await client.Do<IEnumerable<EcDto>>("api/Account/GetMyCarts");
                            // An empty or null first element of the result counts as success;
                            // otherwise nothing is stored and MyCarts stays null, so the next add
                            // fetches again.
                            if (string.IsNullOrEmpty(res.Item1))
                            {
                                App.CurApp.MyCarts = res.Item2;
                                GetedFromServer = true;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Each server entry other than the one just added runs through
                                    // AddToCart with flag 1, so no toasts show and the merge stops
                                    // when the cap is hit.
                                    foreach (var mycard in App.CurApp.MyCarts)
                                    {
                                        if (mycard.Id != data.Id)
                                            if (!AddToCart(mycard, 1)) break;
                                    }
                                });
                            }
                        }
                    });
                }
            }
            else
            {
                // Duplicate by Id: units are added to the existing row, and overwriting data.Qty
                // sends the new total to UpdateCartItem, so a row with Count 2 and an add of 3
                // sends 5.
                fdata.Count += (uint)data.Qty;
                fdata.NotifyOfPropertyChange(() => fdata.Count);
                if (!string.IsNullOrEmpty(App.CurApp.Token))
                {
                    var client = new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token);
                    data.Qty = (int)fdata.Count;
                    client.Do<string>("api/Account/UpdateCartItem", false, data);
                }
            }

            if (flag == 0)
            {
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("添加到购物车成功");
            }

            NotifyOfPropertyChange(() => GoodsCount);
            Notify();
            return true;
        }

        /// <summary>
        /// Runs for any property change on a wired goods row and is also called directly with null
        /// args. It finds the row's shop by Code and rebuilds its threshold and postage from
        /// scratch, so repeated calls give the same result, then refreshes totals; without a shop
        /// row only the totals refresh.
        /// </summary>
        private void T_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var scItem = (ShoppingCartItem)sender;
            var shop = Datas.ToList().Find(item => item.Data.IsShop && item.Data.Code.Equals(scItem.Data.Code));

            if (shop != null)
            {
                // Only checked goods of this shop count, using each row's Amount, so unchecked
                // goods do not move the shop toward free delivery.
                var baseAmount =
                    Datas.Where(d => d.Checked && d.Data.IsSku && d.Data.Code.Equals(scItem.Data.Code)).Sum(d => d.Amount);

                shop.Data.Price = shop.Data.Price0;
                shop.Data.Qty = (int)shop.Data.FreePost;

                // FreePost 100 with checked amounts 120 gives -20, clamped to 0 with postage 0;
                // FreePost -1 also clamps to 0 but keeps Price0. The int cast drops fractions, so
                // 99.9 counts as 99.
                shop.Data.Qty -= (int)baseAmount;
                if (shop.Data.Qty <= 0)
                {
                    shop.Data.Qty = 0;
                    // A negative FreePost means the shop never delivers for free.
                    if (shop.Data.FreePost >= 0)
                        shop.Data.Price = 0;
                }

                // The shop header is checked exactly when at least one of its goods is, which
                // decides whether checkout includes it.
                shop.Checked = Datas.Any(d => d.Checked && d.Data.IsSku && d.Data.Code.Equals(shop.Data.Code));


                shop.NotifyOfPropertyChange(() => shop.PostPrice);
                shop.NotifyOfPropertyChange(() => shop.FreePost);
            }

            Notify();
        }

        /// <summary>
        /// The totals are computed on every read and hold no cached state, so this is how bindings
        /// learn they changed; it has to follow any change to Datas or to a row's Checked, Count or
        /// price.
        /// </summary>
        private void Notify()
        {
            NotifyOfPropertyChange(() => TotalCount);
            NotifyOfPropertyChange(() => BaseAmount);
            NotifyOfPropertyChange(() => AmountWithDeliveryFee);
            NotifyOfPropertyChange(() => CanPay);
            NotifyOfPropertyChange(() => GoodsCount);
        }

        /// <summary>
        /// Runs on the LoginViewModel message after sign-in: clears the flags CommitOrderCmd set
        /// and repeats its signed-in checkout steps with the rows checked at that moment.
        /// </summary>
        public void LoginGoto()
        {
            App.CurApp.GotoFlag = 0;
            App.CurApp.ReturnFlag = 0;
            var command = IoC.Get<CommitOrderViewModel>();
            command.Model.Id = "";

            App.CurApp.WXShareFlag = false;
            App.CurApp.QQShareFlag = false;
            App.CurApp.WeiBoShareFlag = false;
            App.CurApp.ShareRate = 0;

            new AppClient.ApiBase(App.CurApp.baseUrl, App.CurApp.Token).
                Do<string>(
                string.Format("api/Account/ClearShareRate"));


            IoC.Get<INavigationService>()
            .For<CommitOrderViewModel>()
            .WithParam(vm => vm.Datas, Datas.Where(d => d.Checked && d.Count != 0))
            .Navigate(true);
        }

        /// <summary>
        /// Singleton pattern
        /// </summary>
        public static Lazy<ShoppingCart> Instance = new Lazy<ShoppingCart>(() => new ShoppingCart());

    }
}
