/*
 * Handles JPush broadcasts by checking the intent action. A registration is logged, custom
 * messages and opened notifications have their extras parsed as JSON, received notifications have
 * their title, alert and extras logged, and any other action is logged as unhandled. Results only
 * go to the Java anonymous logger; nothing is shown to the user from here.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Java.Util;
using Org.Json;
using CN.Jpush.Android.Api;
using Java.Util.Logging;
using TalroVia.Models;

namespace com.galvador.bt
{
    public class JPushMessageReceiver : BroadcastReceiver
    {
        private static string TAG = "JPushMessageReceiver";
        NotificationManager nm;

        public override void OnReceive(Context context, Intent intent)
        {
            // The manager is looked up on the first broadcast and reused while this receiver
            // object lives.
            if (nm == null)
            {
                nm = (NotificationManager)context.GetSystemService(Context.NotificationService);
            }

            Bundle bundle = intent.Extras;
            if (JPushInterface.ActionRegistrationId.Equals(intent.Action))
            {
                Logger.AnonymousLogger.Log(Level.Info, "JPush用户注册成功");
            }
            else if (JPushInterface.ActionMessageReceived.Equals(intent.Action))
            {
                Logger.AnonymousLogger.Log(Level.Info, "JPush接受到推送下来的自定义消息");
                processCustomMessage(context, bundle);
            }
            else if (JPushInterface.ActionNotificationReceived.Equals(intent.Action))
            {
                Logger.AnonymousLogger.Log(Level.Info, "JPush接受到推送下来的通知");
                receivingNotification(context, bundle);
            }
            else if (JPushInterface.ActionNotificationOpened.Equals(intent.Action))
            {
                Logger.AnonymousLogger.Log(Level.Info, "JPush用户点击打开了通知");
                openNotification(context, bundle);
            }
            else
            {
                Logger.AnonymousLogger.Log(Level.Info, "Unhandled intent - " + intent.Action);
            }
        }

        private void processCustomMessage(Context context, Bundle bundle)
        {
            string title = bundle.GetString(JPushInterface.ExtraTitle);
            string message = bundle.GetString(JPushInterface.ExtraMessage);

            // A custom message with a null or empty title is dropped before its extras are read.
            if (string.IsNullOrEmpty(title))
            {
                Logger.AnonymousLogger.Log(Level.Warning, "Unexpected: empty title (friend). Give up");
                return;
            }

            String extras = bundle.GetString(JPushInterface.ExtraExtra);
            try
            {
                // A null or malformed extras string makes JSONObject throw, which logs a warning
                // and returns; OptString does not throw when "channel" is absent.
                JSONObject extrasJson = new JSONObject(extras);
                string channel = extrasJson.OptString("channel");
            }
            catch (Exception)
            {
                Logger.AnonymousLogger.Log(Level.Warning, "Unexpected: extras is not a valid json:" + extras);
                return;
            }
        }

        private void unreadMessage(string friend, string channel)
        {
        }

        private void receivingNotification(Context context, Bundle bundle)
        {
            string title = bundle.GetString(JPushInterface.ExtraNotificationTitle);
            Logger.AnonymousLogger.Log(Level.Info, " title : " + title);
            // Title, alert and extras are logged as they arrive, and a null value is logged as
            // part of the line.
            string message = bundle.GetString(JPushInterface.ExtraAlert);
            Logger.AnonymousLogger.Log(Level.Info, "message : " + message);
            string extras = bundle.GetString(JPushInterface.ExtraExtra);
            Logger.AnonymousLogger.Log(Level.Info, "extras : " + extras);
        }

        private void openNotification(Context context, Bundle bundle)
        {
            String extras = bundle.GetString(JPushInterface.ExtraExtra);

            try
            {
                // Parsed the same way as custom-message extras: bad JSON logs a warning, and a
                // missing "myKey" does not throw.
                JSONObject extrasJson = new JSONObject(extras);
                string myKey = extrasJson.OptString("myKey");
            }
            catch (Exception)
            {
                Logger.AnonymousLogger.Log(Level.Warning, "Unexpected: extras is not a valid json:" + extras);
                return;
            }
        }
    }
}
