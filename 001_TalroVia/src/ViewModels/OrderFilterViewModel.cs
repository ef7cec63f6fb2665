/*
 * Supplies the order-filter screen and turns its Type option into an EcDto filter.
 */
using System;
using Caliburn.Micro;
using TalroVia.Views;
using TalroVia.Service.Entity;
using AsNum.XFControls;
using static AsNum.XFControls.SelectListView;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using AsNum.XFControls.Options;
using System.Net.Http;
using AppClient.Exceptions;
using Newtonsoft.Json;
using AppClient;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Multiple)]
    public class OrderFilterViewModel : BaseVM_Filter<EcDto>
    {
        public override string Title
        {
            get
            {
                return "订单过滤";
            }
        }

        /// <summary>
        /// Tag starts at 1, so a missing Type yields 1. Otherwise a checked Type gives 1 and an
        /// unchecked one gives 0.
        /// </summary>
        public override EcDto GetFilter()
        {
            EcDto filter = new EcDto { Tag = 1 };
            if (null != this.Type)
            {
                filter.Tag = this.Type.Checked ? 1 : 0;
            }
            return filter;
        }


    }
}
