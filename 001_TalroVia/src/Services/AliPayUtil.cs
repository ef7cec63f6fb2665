/*
 * Builds an Alipay app-payment order, hands it to a platform hook, and turns payment result codes
 * into messages for the user. DoAlipayPay fills an Order and its BizContent, renders it twice,
 * once plain and once through Encode, and passes both strings with the caller's callback to
 * DoAlipayPayWithNative. PostUrl gets a signature for the plain string from the app's own server
 * and appends it to the encoded string. Encode and DoAlipayPayWithNative are virtual, so a
 * subclass supplies the real encoding and the native call.
 */
using AliPay;
using Newtonsoft.Json;
using System;
using System.Net.Http;


namespace TalroVia.Services
{
    public class AliPayUtil
    {
        /// <summary>
        /// Any code other than the five listed, null included, falls to the generic failure
        /// message.
        /// </summary>
        public string GetOrderStateMessage(string State)
        {
            switch (State)
            {
                case "9000":
                    return "订单支付成功";
                case "8000":
                    return "正在处理中";
                case "4000":
                    return "订单支付失败";
                case "6001":
                    return "用户中途取消";
                case "6002":
                    return "网络连接出错";
                default:
                    return "支付失败";
            }
        }
        public void DoAlipayPay(string title, double amount,string out_trade_no, Action<bool, string> func)
        {

            string app_id = "YOUR_ALIPAY_APP_ID";
            Order order = new Order
            {
                app_id = app_id,
                method = "alipay.trade.app.pay",
                charset = "utf-8",
                timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                version = "1.0",
                sign_type = "RSA",
                notify_url = App.CurApp.baseUrl + "/AliPayNotify/AliPayOK"
            };
            order.biz_content = new BizContent
            {
                subject = title,
                out_trade_no = out_trade_no,
                timeout_express = "120m",
                total_amount = amount.ToString(System.Globalization.CultureInfo.InvariantCulture)
            };


            string orderInfo = order.OrderInfoEncoded(null);

            string orderInfoEncoded = order.OrderInfoEncoded(Encode);


            DoAlipayPayWithNative(orderInfo, orderInfoEncoded, func);
        }
        public async System.Threading.Tasks.Task<string> PostUrl(string orderInfo, string orderInfoEncoded)
        {
            using var client = new System.Net.Http.HttpClient();
            var uri = new Uri(App.CurApp.baseUrl + "/AliPayNotify/SignString?content=" + Encode(orderInfo));
            var response = await client.PostAsync(uri, null);
            string ss = await response.Content.ReadAsStringAsync();
            // The server's whole reply body is taken as the signature and appended, encoded, as
            // the sign parameter.
            return orderInfoEncoded + "&sign=" + Encode(ss);


        }


        protected virtual string Encode(string str)
        {
            return str;
        }




        protected virtual void DoAlipayPayWithNative(string orderInfo, string orderInfoEncoded, Action<bool, string> func)
        {

        }


    }
}
