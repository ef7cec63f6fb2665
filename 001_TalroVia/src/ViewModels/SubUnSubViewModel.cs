/*
 * Plain result shapes for a shipment lookup: IdentifyResult carries a success flag, a code and
 * candidate Shippers by code and name, while SubResult reports whether a subscription succeeded
 * and why.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.CSharp.RuntimeBinder;
using TalroVia.Services;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TalroVia.ViewModels
{
    public class IdentifyResult
    {
        public string EBusinessID;
        public string LogisticCode;
        public bool Success;
        public int Code;
        public Shipper[] Shippers;
    }

    public class Shipper
    {
        public string ShipperCode { get; set; }
        public string ShipperName { get; set; }
    }

    public class SubResult
    {
        public string EBusinessID;
        /// <summary>
        /// Times stay as raw strings here; nothing in these classes parses or checks them.
        /// </summary>
        public string UpdateTime;
        public bool Success;
        public string Reason;
        public string EstimatedDeliveryTime;
    }
}
