using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AliPay
{
    /// <summary>
    /// Request parameters of an Alipay app payment (alipay.trade.app.pay).
    /// </summary>
    public class Order
    {
        public string app_id { get; set; }
        public string method { get; set; }
        public string charset { get; set; }
        public string timestamp { get; set; }
        public string version { get; set; }
        public string sign_type { get; set; }
        public string notify_url { get; set; }
        public BizContent biz_content { get; set; }

        /// <summary>
        /// The order string: non-empty parameters sorted by name, "key=value" joined by "&amp;",
        /// biz_content as JSON; each value passed through encode (null = as is).
        /// </summary>
        public string OrderInfoEncoded(Func<string, string> encode)
        {
            var map = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "app_id", app_id },
                { "biz_content", biz_content == null ? null : JsonConvert.SerializeObject(biz_content, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }) },
                { "charset", charset },
                { "method", method },
                { "notify_url", notify_url },
                { "sign_type", sign_type },
                { "timestamp", timestamp },
                { "version", version }
            };
            return string.Join("&", map.Where(p => !string.IsNullOrEmpty(p.Value))
                .Select(p => p.Key + "=" + (encode == null ? p.Value : encode(p.Value))));
        }
    }

    public class BizContent
    {
        public string subject { get; set; }
        public string out_trade_no { get; set; }
        public string timeout_express { get; set; }
        public string total_amount { get; set; }
    }
}
