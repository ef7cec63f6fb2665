/*
 * Shares a web link to QQ or Qzone through the Umeng share SDK, returning NotInstalled at once
 * when QQ is missing and Unknown otherwise.
 */
using Xamarin.Forms;
using TalroVia.ViewModels;
using TalroVia.Droid.Util;

[assembly: Dependency(typeof(TalroVia.Droid.Dependency.QQShareDependency))]
namespace TalroVia.Droid.Dependency
{
    public class QQShareDependency : IQQShare
    {
        public EShareStatus SendMessage(string appid, string title, string description, string icon, int type, string url)
        {
            if (!MainActivity.activityInstance.IsQQInstalled())
                return EShareStatus.NotInstalled;
            var web = new Com.Umeng.Socialize.Media.UMWeb(url);
            web.Title = title;//标题
            // The thumbnail is built from the icon string, with the main activity as its context.
            web.SetThumb(new Com.Umeng.Socialize.Media.UMImage(MainActivity.activityInstance, icon));  //缩略图
            web.Description = description;//描述
            // A type of 1 picks Qzone and every other value picks QQ chat; the share is started on
            // the main activity instance, so that instance must already exist.
            new Com.Umeng.Socialize.ShareAction(MainActivity.activityInstance)
                    .SetPlatform(type == 1 ? Com.Umeng.Socialize.Bean.SHARE_MEDIA.Qzone : Com.Umeng.Socialize.Bean.SHARE_MEDIA.Qq)
                    .WithMedia(web)
                    .SetCallback(MainActivity.activityInstance.umShareListener)//回调监听器
                    .Share();
            // Unknown because the outcome is reported later to umShareListener, not returned here.
            return EShareStatus.Unknown;
        }

    }
}
