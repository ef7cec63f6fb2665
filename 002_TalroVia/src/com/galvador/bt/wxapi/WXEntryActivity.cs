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
    /// The Umeng WeChat callback base class does all the work. Name fixes the Java class path that
    /// WeChat calls back into, so it must stay in step with the package.
    /// </summary>
    [Activity(Name = "com.galvador.bt.wxapi.WXEntryActivity", Exported = true)]
    public class WXEntryActivity : WXCallbackActivity
    {
    }
}
