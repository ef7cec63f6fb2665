using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Util;
using Com.Umeng.Weixin.Callback;
using Com.Umeng.Weixin.View;
using Com.Umeng.Socialize.Media;
using Com.Umeng.Socialize;
using Com.Umeng.Socialize.Bean;
using Xamarin.Forms;
using TalroVia.Droid;
using Plugin.Toasts;

namespace com.galvador.bt.wxapi
{
    /// <summary>
    /// The Umeng WeChat callback base class does the rest of the work. Name fixes the Java class path that
    /// WeChat calls back into, so it must stay in step with the package.
    /// </summary>
    [Activity(Name = "com.galvador.bt.wxapi.WXEntryActivity", Exported = true)]
    public class WXEntryActivity : WXCallbackActivity
    {
        /// <summary>
        /// WeChat's answer to a share sent by WeChatShareDependency (command 2, errCode 0) goes to
        /// the share listener the Umeng shares use, so a Moments share counts like Qzone and Weibo.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            var answer = Intent?.Extras;
            if (answer?.GetString("_wxapi_command_type") == "2" && answer.GetString("_wxapi_baseresp_errcode") == "0")
                MainActivity.activityInstance?.umShareListener?.OnResult(TalroVia.Droid.Dependency.WeChatShareDependency.LastScene == 1 ? SHARE_MEDIA.WeixinCircle : SHARE_MEDIA.Weixin);
            base.OnCreate(savedInstanceState);
        }
    }
}
