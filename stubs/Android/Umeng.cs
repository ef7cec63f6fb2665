// Stand-in for the Umeng social (share, third-party sign-in) and analytics SDK bindings, written from
// the Android head's calls only. The QQ, WeChat and Weibo apps count as installed unless a test marks
// their package missing (Android.Content.PM.PackageManager.Missing). A share reports success to its
// listener; a sign-in completes with the open id of the account signed in to the platform's app. Analytics calls
// are recorded in MobclickAgent.Events.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Com.Umeng.Socialize.Bean;
using Com.Umeng.Socialize.Media;

namespace Com.Umeng.Socialize.Bean
{
    public enum SHARE_MEDIA
    {
        Qq,
        Qzone,
        Weixin,
        WeixinCircle,
        Sina
    }
}

namespace Com.Umeng.Socialize.Media
{
    public class UMImage : Java.Lang.Object
    {
        public UMImage(Context context, string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public class UMWeb : Java.Lang.Object
    {
        public UMWeb(string url)
        {
            Url = url;
        }

        public string Url { get; }
        public string Title { get; set; }
        public string Description { get; set; }
        public UMImage Thumb { get; private set; }

        public void SetThumb(UMImage thumb) => Thumb = thumb;
    }

    /// <summary>Weibo hands the share back through this activity; it has nothing more to do.</summary>
    public class WBShareCallBackActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Finish();
        }
    }
}

namespace Com.Umeng.Socialize
{
    public interface IUMShareListener
    {
        void OnStart(SHARE_MEDIA platform);
        void OnResult(SHARE_MEDIA platform);
        void OnError(SHARE_MEDIA platform, Java.Lang.Throwable t);
        void OnCancel(SHARE_MEDIA platform);
    }

    public interface IUMAuthListener
    {
        void OnAuthStart(SHARE_MEDIA platform);
        void OnAuthComplete(SHARE_MEDIA platform, int action, IDictionary<string, string> data);
        void OnAuthError(SHARE_MEDIA platform, int action, Java.Lang.Throwable t);
        void OnAuthCancel(SHARE_MEDIA platform, int action);
    }

    /// <summary>App keys go to the platforms' own apps; nothing here reads them.</summary>
    public static class PlatformConfig
    {
        public static void SetWeixin(string appId, string appSecret)
        {
        }

        public static void SetQQZone(string appId, string appKey)
        {
        }

        public static void SetSinaWeibo(string appKey, string appSecret, string redirectUrl)
        {
        }
    }

    public class UMShareAPI : Java.Lang.Object
    {
        static readonly UMShareAPI instance = new UMShareAPI();

        public static UMShareAPI Get(Context context) => instance;

        /// <summary>The package of the app that serves the platform.</summary>
        internal static string AppOf(SHARE_MEDIA platform)
        {
            switch (platform)
            {
                case SHARE_MEDIA.Qq:
                case SHARE_MEDIA.Qzone: return "com.tencent.mobileqq";
                case SHARE_MEDIA.Weixin:
                case SHARE_MEDIA.WeixinCircle: return "com.tencent.mm";
                default: return "com.sina.weibo";
            }
        }

        public bool IsInstall(Activity activity, SHARE_MEDIA platform) => PackageManager.IsInstalled(AppOf(platform));

        /// <summary>Signs in through the platform's app: the listener gets the open id ("uid" and "openid") of the
        /// one account signed in there, the same at each sign-in, so an id bound once logs in again.</summary>
        public void GetPlatformInfo(Activity activity, SHARE_MEDIA platform, IUMAuthListener listener)
        {
            listener.OnAuthStart(platform);
            if (!IsInstall(activity, platform))
            {
                listener.OnAuthError(platform, 0, new Java.Lang.Throwable("没有安装应用"));
                return;
            }
            var openId = platform + "-10001";
            ActivityThread.SwitchApp(() => listener.OnAuthComplete(platform, 2,
                new Dictionary<string, string> { { "uid", openId }, { "openid", openId } }));
        }

        public void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public void Release()
        {
        }
    }

    public class ShareAction : Java.Lang.Object
    {
        SHARE_MEDIA platform;
        IUMShareListener listener;

        public ShareAction(Activity activity)
        {
        }

        public ShareAction SetPlatform(SHARE_MEDIA platform)
        {
            this.platform = platform;
            return this;
        }

        public ShareAction WithMedia(UMWeb media) => this;

        public ShareAction SetCallback(IUMShareListener listener)
        {
            this.listener = listener;
            return this;
        }

        /// <summary>The platform's app takes the share and reports success, or an error when it is missing.</summary>
        public void Share()
        {
            listener?.OnStart(platform);
            if (!PackageManager.IsInstalled(UMShareAPI.AppOf(platform)))
                listener?.OnError(platform, new Java.Lang.Throwable("没有安装应用"));
            else
                ActivityThread.SwitchApp(() => listener?.OnResult(platform));
        }
    }
}

namespace Com.Umeng.Weixin.Callback
{
    /// <summary>WeChat hands its answers back through this activity; it has nothing more to do.</summary>
    public class WXCallbackActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Finish();
        }
    }
}

namespace Com.Umeng.Weixin.View
{
    /// <summary>Placeholder: the head only imports this namespace.</summary>
    public static class ViewPlaceholder { }
}

namespace Com.Umeng.Analytics
{
    /// <summary>Records each page start/end, profile sign-in/off and event in Events.</summary>
    public static class MobclickAgent
    {
        public enum EScenarioType
        {
            EUmNormal
        }

        /// <summary>"page-start X", "page-end X", "sign-in ID", "sign-off", "event ID" or "event ID {k=v, ...}".</summary>
        public static readonly List<string> Events = new List<string>();

        static void Record(string entry)
        {
            lock (Events)
                Events.Add(entry);
        }

        public static void SetScenarioType(Context context, EScenarioType type)
        {
        }

        public static void OpenActivityDurationTrack(bool enable)
        {
        }

        public static void SetDebugMode(bool debug)
        {
        }

        public static void OnResume(Context context)
        {
        }

        public static void OnPause(Context context)
        {
        }

        public static void OnPageStart(string pageName) => Record("page-start " + pageName);

        public static void OnPageEnd(string pageName) => Record("page-end " + pageName);

        public static void OnProfileSignIn(string userId) => Record("sign-in " + userId);

        public static void OnProfileSignOff() => Record("sign-off");

        public static void OnEvent(Context context, string eventId) => Record("event " + eventId);

        public static void OnEvent(Context context, string eventId, IDictionary<string, string> map)
        {
            Record("event " + eventId + " {" + string.Join(", ", System.Linq.Enumerable.Select(map, p => p.Key + "=" + p.Value)) + "}");
        }
    }
}
