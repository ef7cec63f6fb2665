/*
 * Forwards page, sign-in and event tracking calls from the shared IDataCollect interface to the
 * Umeng MobclickAgent analytics API, one call for each.
 */
using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(TalroVia.Droid.Services.DataCollectImpl))]
namespace TalroVia.Droid.Services
{
    public class DataCollectImpl:TalroVia.Services.IDataCollect
    {
        public void OnPageStart(string pageNmae)
        {
            Com.Umeng.Analytics.MobclickAgent.OnPageStart(pageNmae);
        }

        public void OnPageEnd(string pageNmae)
        {
            Com.Umeng.Analytics.MobclickAgent.OnPageEnd(pageNmae);
        }

        public void OnProfileSignIn(string userID)
        {
            Com.Umeng.Analytics.MobclickAgent.OnProfileSignIn(userID);
        }

        public void OnProfileSignOff()
        {
            Com.Umeng.Analytics.MobclickAgent.OnProfileSignOff();
        }

        public void OnEvent(string eventId)
        {
            // Both event overloads pass the main activity as their context, so that activity must
            // already exist; the second overload also sends key/value attributes with the event.
            Com.Umeng.Analytics.MobclickAgent.OnEvent(MainActivity.activityInstance, eventId);
        }

        public void OnEvent(string eventId, IDictionary<string, string> map)
        {
            Com.Umeng.Analytics.MobclickAgent.OnEvent(MainActivity.activityInstance, eventId, map);
        }
    }
}
