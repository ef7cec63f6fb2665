// Stand-in for the JPush SDK binding (CN.Jpush.Android.Api.JPushInterface), written from the Android
// head's calls only: the broadcast actions and extra keys, and Init. No push service runs here; a
// test exercises the app's receiver by sending it an Intent with these names.
using Android.Content;

namespace CN.Jpush.Android.Api
{
    public static class JPushInterface
    {
        public const string ActionRegistrationId = "cn.jpush.android.intent.REGISTRATION";
        public const string ActionMessageReceived = "cn.jpush.android.intent.MESSAGE_RECEIVED";
        public const string ActionNotificationReceived = "cn.jpush.android.intent.NOTIFICATION_RECEIVED";
        public const string ActionNotificationOpened = "cn.jpush.android.intent.NOTIFICATION_OPENED";
        public const string ExtraTitle = "cn.jpush.android.TITLE";
        public const string ExtraMessage = "cn.jpush.android.MESSAGE";
        public const string ExtraExtra = "cn.jpush.android.EXTRA";
        public const string ExtraNotificationTitle = "cn.jpush.android.NOTIFICATION_CONTENT_TITLE";
        public const string ExtraAlert = "cn.jpush.android.ALERT";

        public static void SetDebugMode(bool debug)
        {
        }

        /// <summary>There is no push service to register with.</summary>
        public static void Init(Context context)
        {
        }
    }
}
