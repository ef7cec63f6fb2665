/*
 * Shows the goods of one shop, paged from api/sku/GetList at 30 items per page, for the EcDto
 * handed over in ShopOrGoods during navigation. Model holds the filters: Unit is the sort field,
 * set by SortCmd, and PId, Type and Sub come from the category picked in a CatalogViewModel popup.
 * Each filter change runs RefreshCmd, which loads data through GetDatas. ShowDetailCmd opens one
 * item in GoodsViewModel, and GoBackCmd navigates back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Models;
using TalroVia.Repositorys;
using TalroVia.Service.Entity;
using Xamarin.Forms;
using TalroVia.Services;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Singleton)]
    public class ShopViewModel : ListBase<EcDto>
    {
        public override string Title => "商店首页";

        /// <summary>
        /// Filled through navigation parameters, for example from SearchSuggestViewModel;
        /// ShowCatalogCmd and GetDatas both use it without a null check, so it has to be set before
        /// either runs.
        /// </summary>
        public EcDto ShopOrGoods { get; private set; }

        public string ShopName { get; set; }

        public ICommand GoBackCmd { get; }

        public ICommand ShowCatalogCmd { get; }

        public ICommand ShowDetailCmd { get; set; }

        public ICommand SortCmd { get; }

        CatalogViewModel GoodsCatVM { get; set; }

        public ShopViewModel()
        {
            ShowCatalogCmd = this.GetCmd(o =>
            {
                // A new catalog popup is built on every call, using 3 and the shop's PId, and the
                // selection handler is attached to that new instance.
                GoodsCatVM = new CatalogViewModel(3, ShopOrGoods.PId);
                GoodsCatVM.OnSelected += GoodsCatVM_OnSelected;
                PopupHelper.PopupAsync(GoodsCatVM, null, true);
            });
            GoBackCmd = new Command(async () =>
            {
                await IoC.Get<INavigationService>().GoBackAsync();
            });
            ShowDetailCmd = new Command(o =>
            {
                // The command parameter has to be an EcDto, or the cast throws.
                var model = (EcDto)o;
                IoC.Get<INavigationService>()
                    .For<GoodsViewModel>()
                    .WithParam(v => v.Model, model)
                    .Navigate();
            });
            SortCmd = this.GetCmd(o =>
            {
                // The parameter's text becomes the sort field, and the list is reloaded; for
                // example "SaleAll" yields isDescending=True in GetDatas.
                Model.Unit = o.ToString();
                RefreshCmd.Execute(null);
            });
        }

        protected override async Task<Tuple<bool, IEnumerable<EcDto>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null,
            string token = null)
        {
            var client = new LbsApiBase(App.CurApp.baseUrl, string.IsNullOrEmpty(App.CurApp.Token) ? App.CurApp.TempToken : App.CurApp.Token);
            var unit = Model?.Unit;
            // True only for "SaleAll" and sent as isDescending; any other Unit, including null,
            // sends False (bool text is "True" or "False").
            var isAsc = unit == "SaleAll" ? true : false;
            // A shop entry sends its Title as groupId, and a goods entry sends its Code.
            if (ShopOrGoods.IsShop)
            {
                ShopName = ShopOrGoods.Title;
            }
            else
            {
                ShopName = ShopOrGoods.Code;
            }
            // ShopName is an auto-property, so the change has to be raised by hand.
            NotifyOfPropertyChange(() => ShopName);
            // Missing Model fields turn into empty query values. The keyStr and groupId values are
            // URI-escaped, and tag appears twice.
            resUrl =
                $"api/sku/GetList?page={page}&tag=1&type={Model?.Type}&sub={Model?.Sub}&pId={Model?.PId}&groupId={Uri.EscapeDataString(ShopName ?? "")}&keyStr={Uri.EscapeDataString(Model?.Name ?? "")}&tag=1&sort={unit}&isDescending={isAsc}&pageSize=30";
            var tok = await client.Do<IEnumerable<EcDto>>(resUrl);
            if (!string.IsNullOrEmpty(tok.Item1)) //---token 不正確
            {
                // Reloaded once with the temporary token; an error without a login token is returned.
                var hadToken = !string.IsNullOrEmpty(App.CurApp.Token);
                PropertiesHelper.Remove(App.CurApp, "access_token");
                App.CurApp.Token = null;
                await App.CurApp.GetTempToken();
                if (hadToken) RefreshCmd.Execute(null);
            }

            return new Tuple<bool, IEnumerable<EcDto>>(string.IsNullOrEmpty(tok.Item1), tok.Item2);
        }

        protected override async void OnActivate()
        {
            // RefreshCmd is not awaited, so IsBusy is reset as soon as Execute returns.
            IsBusy = true;
            RefreshCmd.Execute(null);
            IsBusy = false;
            DependencyService.Get<IDataCollect>().OnPageStart("ShopView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("ShopView");
            base.OnDeactivate(close);
        }

        /// <summary>
        /// GetIds yields (PId, Type, Sub) for the chosen node. A null node or a deselected one
        /// clears all three to empty strings, which removes the category filter, and either way the
        /// list is reloaded.
        /// </summary>
        private void GoodsCatVM_OnSelected(GoodsCategoryTreeNode obj)
        {
            if (obj != null && obj.IsSelected)
            {
                var ids = GoodsCatVM.GetIds(obj);
                Model.PId = ids.Item1;
                Model.Type = ids.Item2;
                Model.Sub = ids.Item3;
            }
            else
            {
                Model.PId = "";
                Model.Type = "";
                Model.Sub = "";
            }
            RefreshCmd.Execute(null);
        }
    }
}
