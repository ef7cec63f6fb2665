/*
 * Implements sharing and third-party sign-in for Android, registered with Xamarin.Forms
 * DependencyService through the assembly attribute. WeChat and QQ shares return the status their
 * own dependency reports. Weibo shares and sign-ins first check that the target app is installed,
 * then start an Umeng action on MainActivity.activityInstance and return Unknown, leaving the
 * result to that activity's listeners.
 */
using Xamarin.Forms;
using TalroVia.ViewModels;
using TalroVia.Droid.Util;
using Com.Umeng.Socialize;
using Com.Umeng.Socialize.Bean;
using Com.Umeng.Socialize.Media;

[assembly: Dependency(typeof(TalroVia.Droid.Dependency.ShareDependency))]
namespace TalroVia.Droid.Dependency
{
    /// <summary>
    /// IShare on Android: WeChat and QQ go through their own share dependencies, Weibo sharing and
    /// third-party login through Umeng. sType is "QQ", "WeiXin" or "WeiBo".
    /// </summary>
    public class ShareDependency : IShare
    {
        public EShareStatus WXShareMedia(string title, string description, string icon, int type, string url)
        {
            return DependencyService.Get<IWeChatShare>().SendMessage(GoodsShareViewModel.WX_APP_ID, title, description, icon, type, url);
        }

        public EShareStatus QQShareMedia(string title, string description, string icon, int type, string url)
        {
            // The first argument is null here, where the WeChat share passes WX_APP_ID.
            return DependencyService.Get<IQQShare>().SendMessage(null, title, description, icon, type, url);
        }

        public EShareStatus WeiBoShareMedia(string title, string description, string icon, int type, string url)
        {
            // Returns NotInstalled before any Umeng call is built, so nothing is launched.
            if (!IsInstall("WeiBo"))
                return EShareStatus.NotInstalled;
            var act = MainActivity.activityInstance;
            var web = new UMWeb(url);
            web.Title = title;
            // The thumbnail is built from icon with the activity as its context.
            web.SetThumb(new UMImage(act, icon));
            web.Description = description;
            new ShareAction(act).SetPlatform(SHARE_MEDIA.Sina).WithMedia(web).SetCallback(act.umShareListener).Share();
            // The outcome is reported later to umShareListener.
            return EShareStatus.Unknown;
        }

        /// <summary>
        /// Starts the platform's sign-in; umAuthListener then calls App.ThirdPlatformLogin with the open id.
        /// </summary>
        public EShareStatus ThirdPlatformLogin(string sType)
        {
            if (!IsInstall(sType))
                return EShareStatus.NotInstalled;
            var act = MainActivity.activityInstance;
            // Any sType other than "QQ" or "WeiXin", including "WeiBo" or an unknown value, maps
            // to Sina.
            var platform = sType == "QQ" ? SHARE_MEDIA.Qq : sType == "WeiXin" ? SHARE_MEDIA.Weixin : SHARE_MEDIA.Sina;
            UMShareAPI.Get(act).GetPlatformInfo(act, platform, act.umAuthListener);
            return EShareStatus.Unknown;
        }

        public bool IsInstall(string sType)
        {
            var act = MainActivity.activityInstance;
            if (sType == "QQ")
                return act.IsQQInstalled();
            if (sType == "WeiXin")
                return act.IsWeChatInstalled();
            // Every sType other than "QQ" or "WeiXin" is checked against the Weibo package.
            return act.IsInstalled("com.sina.weibo");
        }
    }
}
