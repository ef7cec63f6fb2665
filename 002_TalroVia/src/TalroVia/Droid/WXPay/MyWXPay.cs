using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Android.Content;
using Com.Tencent.MM.Sdk.Modelpay;
using TalroVia.Droid.Util;
using TalroVia.ViewModels;

namespace TalroVia.Droid.WXPay
{
    /// <summary>
    /// WeChat app payment: a unified order gives the prepay id, GenPayReq turns it into the request
    /// handed to the WeChat app. Fields are signed as in MainActivity.CreateSign: key=value pairs in
    /// ascending key order, then &amp;key=API key, MD5, uppercase.
    /// </summary>
    public class MyWXPay
    {
        /// <summary>
        /// WeChat Pay's merchant API; TALROVIA_WXPAYURL points it at a stand-in.
        /// </summary>
        public static string ApiUrl
        {
            get { return Environment.GetEnvironmentVariable("TALROVIA_WXPAYURL") ?? "https://api.mch.weixin.qq.com"; }
        }
        static string UnifiedOrderUrl => ApiUrl + "/pay/unifiedorder";
        Context context;

        /// <summary>
        /// Supplies the merchant order id (out_trade_no); without a handler one is made here.
        /// </summary>
        public event Func<string> GoMyId;
        public string MyOrderId { get; private set; }

        public MyWXPay(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes as lowercase hex.
        /// </summary>
        public string PublicMD5(string str)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(str))).Replace("-", "").ToLower();
        }

        string Sign(SortedDictionary<string, string> fields)
        {
            var str = string.Join("&", fields.Select(d => d.Key + "=" + d.Value)) + "&key=" + GoodsShareViewModel.WX_API_KEY;
            return PublicMD5(str).ToUpper();
        }

        /// <summary>
        /// Places the unified order for feeInFen (fen) and returns the prepay id, or "" when WeChat refuses it.
        /// </summary>
        public async Task<string> GoPrePayId(string title, string feeInFen)
        {
            MyOrderId = GoMyId?.Invoke() ?? DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var fields = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "appid", GoodsShareViewModel.WX_APP_ID },
                { "body", title },
                { "mch_id", GoodsShareViewModel.WX_MCH_ID },
                { "nonce_str", Guid.NewGuid().ToString("N") },
                { "notify_url", App.CurApp.baseUrl + "/WXPayNotify/WXPayOK" },
                { "out_trade_no", MyOrderId },
                { "spbill_create_ip", "127.0.0.1" },
                { "total_fee", feeInFen },
                { "trade_type", "APP" },
            };
            fields.Add("sign", Sign(fields));
            var xml = "<xml>" + string.Concat(fields.Select(d => string.Format("<{0}>{1}</{0}>", d.Key, SecurityElement.Escape(d.Value)))) + "</xml>";
            var reply = await Task.Run(() => HttpClientHelper.PostXmlResponse(UnifiedOrderUrl, xml));
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(reply);
            Func<string, string> get = n => doc.DocumentElement[n]?.InnerText;
            return get("return_code") == "SUCCESS" && get("result_code") == "SUCCESS" ? get("prepay_id") : "";
        }

        public PayReq GenPayReq(string prepayId)
        {
            var fields = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "appid", GoodsShareViewModel.WX_APP_ID },
                { "noncestr", Guid.NewGuid().ToString("N") },
                { "package", "Sign=WXPay" },
                { "partnerid", GoodsShareViewModel.WX_MCH_ID },
                { "prepayid", prepayId },
                { "timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
            };
            var req = new PayReq();
            req.AppId = fields["appid"];
            req.PartnerId = fields["partnerid"];
            req.PrepayId = prepayId;
            req.PackageValue = fields["package"];
            req.NonceStr = fields["noncestr"];
            req.TimeStamp = fields["timestamp"];
            req.Sign = Sign(fields);
            return req;
        }
    }
}
