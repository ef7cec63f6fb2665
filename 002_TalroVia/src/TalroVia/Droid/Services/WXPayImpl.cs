/*
 * Drives WeChat Pay on Android in two steps. Pay shows a progress dialog, creates a MyWXPay, asks
 * it for a prepay id and keeps that instance. PayGo then builds a payment request from the id with
 * the same instance and sends it through the activity's WeChat API. PayGo depends on an earlier
 * Pay call, since wp stays null until then.
 */
using Android.App;
using TalroVia.Droid.WXPay;
using System;
using System.Text;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(TalroVia.Droid.Services.WXPayImpl))]
namespace TalroVia.Droid.Services
{
    public class WXPayImpl : TalroVia.Services.IWXPay
    {
        MyWXPay wp = null;
        public string MyOrderId { get; set; }= "";
        string pid;
        public event Func<string> GoMyId;

        /// <summary>
        /// Returns the prepay id, or "" if this attempt failed, so no earlier order's id is reused.
        /// </summary>
        public async Task<string> Pay(BaseVM page, string title, string fee="1")
        {
            var pd = Android.App.ProgressDialog.Show(Xamarin.Forms.Forms.Context, Xamarin.Forms.Forms.Context.GetString(Resource.String.toast_loading), Xamarin.Forms.Forms.Context.GetString(Resource.String.msg_generate_preId));
            try
            {
                try
                {
                    wp = new MyWXPay(Xamarin.Forms.Forms.Context); 
                    if (GoMyId != null)
                        wp.GoMyId += GoMyId;

                    var mypid = "";
                    mypid = await wp.GoPrePayId(title, fee);

                    pid = mypid;

                    MyOrderId = wp.MyOrderId;
                }
                catch (Exception ex)
                {
                    ex.ToAllMsg();
                    pid = "";
                }
            }
            finally
            {
                // The dialog stays up for at least one extra second, even after a failure, before
                // it is dismissed.
                await Task.Delay (1000);
                if (pd != null)
                {
                    pd.Dismiss();
                    pd = null;
                }
            }
            return pid;
        }

        public async Task<string> PayGo(string preId)
        {
            string error = null;
            try
            {
                try
                {
                    if (!string.IsNullOrEmpty(preId))
                    {
                        var req = wp.GenPayReq(preId);
                        MainActivity.activityInstance.wxApi.SendReq(req);
                    }
                    else
                        error = "发送微信支付失败";
                }
                catch (Exception ex)
                {
                    error = ex.ToAllMsg();
                }
            }
            finally
            {
                // Every PayGo call waits three seconds before any error toast is shown and the
                // result is returned.
                await Task.Delay (3000);
            }

            if (!string.IsNullOrEmpty(error))
                Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "出错了:" + error, Android.Widget.ToastLength.Long).Show();

            // Null means the request was handed to WeChat; otherwise the text describes the
            // failure.
            return error;
        }
    }
}
