/*
 * Shares a web page link to WeChat chat or Moments: it builds a WXMediaMessage with a title, a
 * description and a 128x128 thumbnail fetched from the icon address, sends it through the
 * activity's IWXAPI and records the scene for the later answer. The returned status reflects only
 * whether SendReq accepted the request, not what the user finally did.
 */
using System;
using Xamarin.Forms;
using TalroVia.ViewModels;
using TalroVia.Droid.Util;
using Com.Tencent.MM.Sdk.Openapi;
using Com.Tencent.MM.Sdk.Modelmsg;

[assembly: Dependency(typeof(TalroVia.Droid.Dependency.WeChatShareDependency))]
namespace TalroVia.Droid.Dependency
{
    public class WeChatShareDependency : IWeChatShare
    {
        /// <summary>
        /// Scene of the last share sent (0 chat, 1 Moments); WeChat's answer does not name it, so
        /// WXEntryActivity reads it here.
        /// </summary>
        internal static int LastScene;

        public EShareStatus SendMessage(string appid, string title, string description, string icon, int scene, string url)
        {
            if (!MainActivity.activityInstance.IsWeChatInstalled())
                return EShareStatus.NotInstalled;
            IWXAPI api = MainActivity.activityInstance.wxApi;

            var webpage = new WXWebpageObject();
            webpage.WebpageUrl = url;

            var msg = new WXMediaMessage();
            msg.Title = title;
            msg.Description = description;
            // The finally block below disposes this stream whether sending succeeds or throws.
            var stream = Util.HttpUtil.GetStream(icon, "");
            try
            {
                Android.Graphics.Bitmap bmp = null;
                Android.Graphics.Bitmap thumbBmp = null;
                bmp = Android.Graphics.BitmapFactory.DecodeStream(stream);
                // If the icon does not decode, thumbBmp stays null and is passed to SetThumbImage
                // as it is.
                if (bmp != null)
                    thumbBmp = Android.Graphics.Bitmap.CreateScaledBitmap(bmp, 128, 128, true);
                msg.SetThumbImage(thumbBmp);

                msg.MediaObjectType = webpage;

                var req = new SendMessageToWX.Req();
                req.Transaction = BuildTransaction("webpage");
                req.Message = msg;
                req.Scene = scene;
                LastScene = scene;
                bool success = api.SendReq(req);
                if (bmp != null)
                    bmp.Dispose();
                if (thumbBmp != null)
                    thumbBmp.Dispose();

                return success ? EShareStatus.Success : EShareStatus.Fail;
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Joins the type and the current long time string, so a call with "webpage" yields
        /// "webpage" followed by the time; two requests within the same displayed second get the
        /// same label.
        /// </summary>
        string BuildTransaction(string type)
        {
            return type == null ? DateTime.Now.ToLongTimeString() : type + DateTime.Now.ToLongTimeString();
        }


    }
}
