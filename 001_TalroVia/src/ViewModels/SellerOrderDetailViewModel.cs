/*
 * Shows one seller order and links out to its shipment tracking and goods. ShowTracesCmd opens a
 * tracking page for an Ec_Express, in the external browser on iOS and in the in-app web view
 * elsewhere. GoTracesCmd maps a tapped Trace back to its shipment in Model.Expresses and opens the
 * trace page. ShowGoodsCmd loads the ordered item by id and hands it to the order-list view model
 * to display.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using AppClient;
using Xamarin.Forms;
using System.Collections;
using TalroVia.Service.Entity;
using TalroVia.Services;
namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.InstancePerContainer)]
    public class SellerOrderDetailViewModel : BaseVM<EcDto>
    {
        public ICommand ShowTracesCmd { get; }
        public ICommand GoTracesCmd { get; }
        public ICommand ShowGoodsCmd { get; }

        public override string Title
        {
            get { return "订单详情"; }
        }

        public int Size
        {
            get
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    return 34;
                }
                else
                {
                    return 28;
                }

            }
        }

        public SellerOrderDetailViewModel()
        {
            this.ShowTracesCmd = new Command(o =>
            {
                var express = (Ec_Express)o;
                if (Device.OS == TargetPlatform.iOS)
                {
                    // On iOS this leaves the app for the browser, so the query carries a callback
                    // address that points back to the app.
                    Device.OpenUri(new Uri("http://m.kuaidi100.com/index_all.html?type=" + express.ShipperName + "&postid=" + express.LogisticCode + "&callbackurl=http://m.shop.example/openApp.html?toApp=shopapp"));
                }
                else
                {
                    IDictionary<string, object> parameters = new Dictionary<string, object>();
                    // Id carries the page address and Name the title; for example, code "123"
                    // gives "123 物流信息". The web view model receives this object under the key
                    // "Model".
                    BaseDto link = new BaseDto { Name = express.LogisticCode + " 物流信息", Id = "http://m.kuaidi100.com/index_all.html?type=" + express.ShipperName + "&postid=" + express.LogisticCode };
                    parameters.Add("Model", link);
                    IoC.Get<INavigationService>().NavigateToViewModelAsync<H5_CmsViewModel>(parameters);
                }
            });

            this.GoTracesCmd = new Command(o =>
            {
                Ec_Express express = null;
                var i = 0;
                foreach (var item in Model.Expresses)
                {
                    // Remark holds the shipment's position as decimal text, so Remark "1" selects
                    // the second shipment. With no match, express stays null and the trace page
                    // opens with null.
                    if (i.ToString() == ((Trace)o).Remark)
                    {
                        express = item;
                        break;
                    }
                    i++;
                }
                IoC.Get<INavigationService>()
                  .For<TraceViewModel>()
                  .WithParam(p => p.Express, express)
                  .Navigate();
            });

            this.ShowGoodsCmd = new Command(async o =>
            {
                var obj = await new AppClient.LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<EcDto>(string.Format("api/sku/GetOneByID?id={0}", ((EcDto)o).Id));
                // Any error text ends the command here, and nothing is shown to the user.
                if(!string.IsNullOrEmpty(obj.Item1)){
                    return;
                }
                // Showing the detail is delegated to the order-list view model resolved from the
                // container.
                IoC.Get<SellerMyOrderListViewModel>().goGoodsDetail(obj.Item2);
            });
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("SellerOrderDetailView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("SellerOrderDetailView");
            base.OnDeactivate(close);
        }
    }
}
