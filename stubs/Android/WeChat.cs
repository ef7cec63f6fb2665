// Stand-in for the Tencent WeChat SDK binding (Com.Tencent.MM.Sdk), written from the Android head's
// calls only. WeChat counts as installed unless a test marks "com.tencent.mm" missing. A request
// switches to WeChat and back; WeChat answers through the app's <package>.wxapi activity (started
// only if the app has it): a share succeeds, a payment is cancelled (unpaid) unless a test sets Paid.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Com.Tencent.MM.Sdk.Modelbase;

namespace Com.Tencent.MM.Sdk.Modelbase
{
    public abstract class BaseReq : Java.Lang.Object
    {
        public string Transaction { get; set; }
    }
}

namespace Com.Tencent.MM.Sdk.Modelmsg
{
    public class WXWebpageObject : Java.Lang.Object
    {
        public string WebpageUrl { get; set; }
    }

    public class WXMediaMessage : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public Java.Lang.Object MediaObjectType { get; set; }
        public Android.Graphics.Bitmap Thumb { get; private set; }

        /// <summary>A null thumbnail sends none.</summary>
        public void SetThumbImage(Android.Graphics.Bitmap bitmap) => Thumb = bitmap;
    }

    public class SendMessageToWX
    {
        public class Req : BaseReq
        {
            public WXMediaMessage Message { get; set; }
            public int Scene { get; set; }
        }
    }
}

namespace Com.Tencent.MM.Sdk.Modelpay
{
    public class PayReq : BaseReq
    {
        public string AppId { get; set; }
        public string PartnerId { get; set; }
        public string PrepayId { get; set; }
        public string NonceStr { get; set; }
        public string TimeStamp { get; set; }
        public string PackageValue { get; set; }
        public string Sign { get; set; }
    }
}

namespace Com.Tencent.MM.Sdk.Openapi
{
    public interface IWXAPI
    {
        bool IsWXAppInstalled { get; }
        bool RegisterApp(string appId);
        bool SendReq(BaseReq req);
    }

    public static class WXAPIFactory
    {
        /// <summary>A payment is answered as paid only when a test sets this.</summary>
        public static bool Paid { get; set; }

        public static IWXAPI CreateWXAPI(Context context, string appId, bool checkSignature) => new WXApi(context);

        sealed class WXApi : IWXAPI
        {
            readonly Context context;
            bool registered;

            public WXApi(Context context)
            {
                this.context = context;
            }

            public bool IsWXAppInstalled => PackageManager.IsInstalled("com.tencent.mm");

            public bool RegisterApp(string appId)
            {
                registered = IsWXAppInstalled;
                return registered;
            }

            /// <summary>False when WeChat is missing or the app is not registered; else WeChat takes the request.</summary>
            public bool SendReq(BaseReq req)
            {
                if (!registered || !IsWXAppInstalled)
                    return false;
                var pay = req is Modelpay.PayReq;
                // WeChat's answer: errCode 0 success, -2 cancelled by the user; command 5 pay, 2 share.
                var answer = new Intent().SetClassName(context.PackageName, context.PackageName + (pay ? ".wxapi.WXPayEntryActivity" : ".wxapi.WXEntryActivity"))
                    .PutExtra("_wxapi_command_type", pay ? "5" : "2")
                    .PutExtra("_wxapi_baseresp_errcode", pay && !Paid ? "-2" : "0")
                    .PutExtra("_wxapi_baseresp_transaction", req.Transaction);
                ActivityThread.SwitchApp(() => context.StartActivity(answer));
                return true;
            }
        }
    }
}
