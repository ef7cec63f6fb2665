/*
 * Runs an Alipay payment on Android: the order string from PostUrl goes to the activity's Alipay
 * client on a worker thread, and the reply's status code and message go to the callback.
 */
using System;
using AsNum.XFControls;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Web;
using TalroVia.Services;

[assembly: Dependency(typeof(TalroVia.Droid.Dependency.AliPayDependency))]
namespace TalroVia.Droid.Dependency
{
    public class AliPayDependency : AliPayUtil
    {
        protected override async void DoAlipayPayWithNative(string orderInfo, string orderInfoEncoded, Action<bool, string> func)
        {
            var orderString = await PostUrl(orderInfo, orderInfoEncoded);

            var msg = string.Empty;

            await Task.Run(() =>
            {
                msg = MainActivity.activityInstance.aliPay.Pay(orderString, true);
            });

            // For a reply holding resultStatus={9000}, group 1 is 9000, the only code reported as
            // success; when nothing matches, the status is an empty string.
            Regex exp = new Regex("resultStatus={([^}]+)}");
            var status = exp.Match(msg).Groups[1].Value;

            func?.Invoke(status == "9000", GetOrderStateMessage(status));
        }

        protected override string Encode(string str)
        {
            return HttpUtility.UrlEncode(str);
        }
    }
}
