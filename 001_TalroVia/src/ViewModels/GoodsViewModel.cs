using System;
using System.Collections.Generic;
using System.Windows.Input;
using AsNum.XFControls;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using TalroVia.Services;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 商品详情: a details tab and a comments tab for one SKU, with cart and buy-now actions.
    /// </summary>
    [Regist(InstanceMode.PerRequest)]
    public class GoodsViewModel : BaseVM<EcDto>
    {
        public static string MESSAGE_KEY_AddToCart = "ADDTOCART";

        public override string Title => "商品详情";

        /// <summary>
        /// Rebuilt with every new Model, so the tabs always show the SKU that was passed in.
        /// </summary>
        public List<ISelectable> SubVMs { get; private set; }

        public override EcDto Model
        {
            get { return base.Model; }
            set
            {
                base.Model = value;
                SubVMs = new List<ISelectable> { new GoodsInfoViewModel(Model), new CommentListViewModel { ID = Model.Id } };
                NotifyOfPropertyChange(() => SubVMs);
            }
        }

        /// <summary>
        /// Keeps the back button clear of the iOS status bar.
        /// </summary>
        public Thickness ReturnMargin => Device.OS == TargetPlatform.iOS ? new Thickness(0, 20, 0, 0) : new Thickness(0);

        int _count = 1;
        /// <summary>
        /// Quantity for the cart or the buy-now order, kept within 1..999.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                _count = value < 1 ? 1 : value > 999 ? 999 : value;
                NotifyOfPropertyChange(() => Count);
            }
        }

        public ICommand ReturnCmd { get; }
        public ICommand GotoShopCmd { get; }
        public ICommand CallSalerCmd { get; }
        public ICommand GotoCartCmd { get; }
        public ICommand AddToCartCmd { get; }
        public ICommand AddCmd { get; }
        public ICommand MinusCmd { get; }
        public ICommand CommitOrderCmd { get; }

        public GoodsViewModel(INavigationService ns)
        {
            NS = ns;
            ReturnCmd = new Command(async () => await NS.GoBackAsync(true));
            GotoShopCmd = new Command(() => NS.For<ShopViewModel>().WithParam(s => s.ShopOrGoods, Model).Navigate());
            CallSalerCmd = new Command(() => GoUrlCmd.Execute("tel:" + Model.CsTel));
            GotoCartCmd = new Command(async () =>
            {
                IoC.Get<ShoppingCartPopupViewModel>().Title = "我的购物车";
                await NS.NavigateToViewModelAsync<ShoppingCartPopupViewModel>(null, true);
            });
            AddCmd = new Command(() => Count++);
            MinusCmd = new Command(() => Count--);
            AddToCartCmd = new Command(() =>
            {
                if (Model.Qty == 0)
                {
                    UIHelper.ShowToast(Application.Current.MainPage, "暂时无货，请更换产品或等待到货。", "温馨提示：");
                    return;
                }
                // The cart gets a copy carrying the chosen count, so the shown SKU keeps its stock.
                var neo = DataHelper.Clone(Model);
                neo.Qty = Count;
                MessagingCenter.Send<GoodsViewModel, EcDto>(this, MESSAGE_KEY_AddToCart, neo);
            });
            CommitOrderCmd = new Command(async () =>
            {
                DependencyService.Get<IDataCollect>().OnEvent("buy_type", new Dictionary<string, string> { { "type", "GoodsView" } });
                if (string.IsNullOrEmpty(App.CurApp.Token))
                {
                    await App.CurApp.ExecuteSetting("登录");
                    return;
                }
                if (Model.Qty == 0)
                {
                    UIHelper.ShowToast(Application.Current.MainPage, "暂时无货，请更换产品或等待到货。", "温馨提示：");
                    return;
                }
                IoC.Get<CommitOrderViewModel>().Model.Id = "";
                App.CurApp.WXShareFlag = false;
                App.CurApp.QQShareFlag = false;
                App.CurApp.WeiBoShareFlag = false;
                App.CurApp.ShareRate = 0;
                new AppClient.ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>("api/Account/ClearShareRate");
                await NS.For<CommitOrderViewModel>().WithParam(vm => vm.Datas, BuyNowItems()).Navigate(true);
            });
        }

        /// <summary>
        /// The checkout lines for buying this SKU alone: its shop row (delivery fee in Price, the
        /// amount still missing for free delivery in Qty, as the cart keeps them) and the goods row.
        /// </summary>
        List<ShoppingCartItem> BuyNowItems()
        {
            var goods = DataHelper.Clone(Model);
            goods.IsShop = false;
            goods.Qty = Count;
            var shop = DataHelper.Clone(Model);
            shop.Title = shop.Code;
            shop.Id += "shop";
            shop.IsShop = true;
            shop.Price = shop.Price0;
            shop.Qty = (int)shop.FreePost - (int)(goods.Price * Count);
            // A negative FreePost means the shop never posts for free.
            if (shop.FreePost >= 0 && shop.Qty <= 0)
            {
                shop.Qty = 0;
                shop.Price = 0;
            }
            return new List<ShoppingCartItem>
            {
                new ShoppingCartItem { Checked = true, Count = 1, Data = shop },
                new ShoppingCartItem { Checked = true, Count = (uint)Count, Data = goods },
            };
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("GoodsView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("GoodsView");
            if (close && SubVMs?[0] is GoodsInfoViewModel info)
                info.Closed = true;
            base.OnDeactivate(close);
        }
    }
}
