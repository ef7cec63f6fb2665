using Android.Content;

namespace TalroVia.Droid.Util
{
    public static class AppInstalled
    {
        public static bool IsQQInstalled(this Context context)
        {
            return context.IsInstalled("com.tencent.mobileqq");
        }

        public static bool IsWeChatInstalled(this Context context)
        {
            return context.IsInstalled("com.tencent.mm");
        }

        /// <summary>
        /// True when the package manager knows the package; any failure counts as not installed.
        /// </summary>
        public static bool IsInstalled(this Context context, string packageName)
        {
            try
            {
                return context.PackageManager.GetPackageInfo(packageName, 0) != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
