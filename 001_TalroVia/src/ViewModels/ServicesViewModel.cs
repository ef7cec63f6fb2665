/*
 * Shows a popup list of service points for a sender's city and location, fetched from the shop API
 * in the background, and passes the chosen point to subscribers. SenderRegion must be set before
 * GetServices runs, since the query reads its city name and Region2 coordinates. A successful
 * fetch replaces Datas and raises a change notice. Picking an item sends it under
 * Select_MESSAGE_KEY, then closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using TalroVia.Service.Entity;
using AppClient;
using TalroVia.Models;
using System.Linq;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 服务点选择
    /// </summary>
    [Regist(InstanceMode.Transient)]
    public class ServicesViewModel : PopupPageBaseVM
    {
        /// <summary>
        /// 服务点选择
        /// </summary>
        public static readonly string Select_MESSAGE_KEY = "SELECT_SERVICE";
        public override string Title => "服务点选择";
        /// <summary>
        /// 寄件城市，可选服务点
        /// </summary>
        public ChoicedRegion SenderRegion { get; set; }
        /// <summary>
        /// 服务点
        /// </summary>
        public IEnumerable<EcDto> Datas { get; set;}
        public ICommand SelectServiceCmd { get; }
        /// <summary>
        /// 刷新
        /// </summary>
        public ICommand RefreshCmd { get; }

        public ServicesViewModel()
        {
           
            SelectServiceCmd = new Command((o) => {
                // The parameter is cast with as, so anything other than an EcDto is sent as null.
                var p = o as EcDto;

                MessagingCenter.Send(
                    this,
                    Select_MESSAGE_KEY,
                    p);

                // The popup closes only after the message is sent, so subscribers get the choice
                // first.
                GoCancelCmd.Execute(null);
            });
        }
        /// <summary>
        /// 获取可用的服务点
        /// </summary>
        /// <param name="expressid"></param>
        public void GetServices(string expressid = "")
        {
            // The task is not awaited or returned, so the caller neither waits for the list nor
            // sees any exception raised while fetching it.
            Task.Run(async () =>
            {
                var result = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token)
                   .Do<IEnumerable<EcDto>>(
                                          $"api/shop/GetServices?addrKey={SenderRegion.CityName}&x={SenderRegion.Region2.Lng}&y={SenderRegion.Region2.Lat}&expressid={expressid}"
                                          , true);
                // Item1 carries error text; when it is empty, Item2 holds the service points.
                if (string.IsNullOrEmpty(result.Item1))
                {
                    if (result.Item2.Count() >= 0)
                    {
                        Datas = result.Item2;

                        NotifyOfPropertyChange(() => Datas);
                    }

                }
            });
        }

        public override async Task OkCb()
        {
            
        }

        protected override void OnActivate()
        {
            // Page tracking is keyed by the name "ServicesView", which OnDeactivate closes with
            // the same name.
            DependencyService.Get<Services.IDataCollect>().OnPageStart("ServicesView");

            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<Services.IDataCollect>().OnPageEnd("ServicesView");

            base.OnDeactivate(close);
        }
    }
}
