/*
 * Supplies Android device services for the shared IDevice interface: image dimensions from bytes
 * or a downloaded URL, telephony identifiers, the app's version code, and an in-app update. The
 * update downloads an APK, checks that its package name and signatures match the installed app,
 * and only then opens the system installer. The update path shares the save location from
 * GetSavePath and the download address from ApkUrl.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using TalroVia.Services;
using Xamarin.Forms;
using Android;
using Android.Content;
using Android.App;
using Android.Media;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Runtime;
using Android.OS;
using Android.Telephony;
using ZXing;
using MA = Android;
using MD = Android.Media;
using MC = Android.Content;
using MW = Android.Widget;
using Android.Provider;
using FFImageLoading.Forms.Droid;
using FFImageLoading.Forms;
using ZXing.Net.Mobile.Forms.Android;
using Rg.Plugins.Popup.Services;

[assembly: Xamarin.Forms.Dependency(typeof(TalroVia.Droid.Services.DeviceImpl))]
namespace TalroVia.Droid.Services
{
    public class DeviceImpl : IDevice
    {
        /// <summary>
        /// The update package's address; TALROVIA_APKURL points it at a stand-in.
        /// </summary>
        static string ApkUrl
        {
            get { return System.Environment.GetEnvironmentVariable("TALROVIA_APKURL") ?? "http://app-download.example/download/app.apk"; }
        }

        public Size GetImageSize(byte[] imageData)
        {
            // Undecodable bytes leave bmp null, and reading its size then throws; unlike the URL
            // overload, nothing here catches that.
            using (Bitmap bmp = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
                return new Size(bmp.Width, bmp.Height);
        }

        /// <summary>
        /// Downloads the whole image into memory before decoding it; any download or decode
        /// failure, including a body that does not decode, yields a size of 0 by 0.
        /// </summary>
        public Size GetImageSize(string ImgUrl)
        {
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                try
                {
                    using (Stream webStream = new MemoryStream(client.DownloadData(ImgUrl)))
                    {
                        using (Bitmap bmp = BitmapFactory.DecodeStream(webStream))
                            return new Size(bmp.Width, bmp.Height);
                    } //using  
                } //try  
                catch 
                {
                    return new Size(0, 0);
                } //catch  
            } //using  
        }

        public string GetDeviceID()
        {
            // The manager is disposed after each read, so every call fetches a fresh
            // TelephonyManager.
            using (TelephonyManager tManager = (TelephonyManager)Forms.Context.GetSystemService(Context.TelephonyService))
            {
                return tManager.DeviceId;
            }
        }

        public string GetPhoneNumber()
        {
            using (TelephonyManager tManager = (TelephonyManager)Forms.Context.GetSystemService(Context.TelephonyService))
            {
                return tManager.Line1Number;
            }
        }

        public int GetVersionCode()
        {
            try
            {
                var packageName = global::Xamarin.Forms.Forms.Context.PackageName;
                var pacInfo = global::Xamarin.Forms.Forms.Context.PackageManager.GetPackageInfo(packageName, 0);
                var currentVersionCode = pacInfo.VersionCode;
                return currentVersionCode;
            }
            catch { }
            // Any failure while looking up the package info falls through to here, so callers must
            // treat -1 as an unknown version.
            return -1;
        }

        public async Task InstallApp(string filePath = null, ProgressBar progressBar = null)
        {
            var context = Forms.Context;
            if (context == null)
                return;

            // With no path given, the APK goes to app.apk in the directory from GetSavePath, which
            // already ends in a slash.
            filePath = filePath ?? GetSavePath() + "app.apk";

            var progress = new Progress<int>();
            // Used to move the progress bar.
            progress.ProgressChanged += (s, args) =>
            {
                if (progressBar != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Progress arrives as a percentage, so 50 becomes 0.5 on the bar, animated
                        // over 250 ms on the main thread.
                        progressBar.ProgressTo(args * 1.0 / 100, 250, Easing.Linear);
                    });
                }
            };

            await DownloadHelper.DownloadFileTask(DownloadHelper.BuilderWebClient(progress),
                filePath, ApkUrl);
            // The top popup page is closed once the download completes and before the package is
            // checked.
            await PopupNavigation.PopAsync();

            // A downloaded file that fails the package and signature check is deleted and nothing
            // is installed; errors while deleting are ignored.
            if (!IsSignedAsInstalledApp(context, filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch { }
                return;
            }

            var promptInstall = new Intent(Intent.ActionView);
            promptInstall.SetDataAndType(
                Android.Net.Uri.Parse("file://" + filePath), "application/vnd.android.package-archive");
            promptInstall.SetFlags(ActivityFlags.NewTask);
            context.StartActivity(promptInstall);
        }

        /// <summary>
        /// Returns true only when the archive's package name equals the running app's and both
        /// sides hold the same number of signatures, with each archive signature matching some
        /// installed one by its character string. For example, one matching signature on each side
        /// passes, while an archive with no signatures, or any exception during lookup, fails.
        /// </summary>
        static bool IsSignedAsInstalledApp(Context context, string apkPath)
        {
            try
            {
                var pm = context.PackageManager;
                var archive = pm.GetPackageArchiveInfo(apkPath, PackageInfoFlags.Signatures);
                if (archive == null || archive.PackageName != context.PackageName || archive.Signatures == null || archive.Signatures.Count == 0)
                    return false;
                var installed = pm.GetPackageInfo(context.PackageName, PackageInfoFlags.Signatures);
                if (installed == null || installed.Signatures == null || installed.Signatures.Count != archive.Signatures.Count)
                    return false;
                foreach (var sig in archive.Signatures)
                {
                    var found = false;
                    foreach (var own in installed.Signatures)
                    {
                        if (own.ToCharsString() == sig.ToCharsString())
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        static string GetSavePath()
        {
            string storagePath = "";
            // Uses the external storage root when it is mounted, and the public Downloads
            // directory otherwise; either path ends in a slash.
            if (Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted))
            {
                storagePath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/";
            }
            else
            {
                storagePath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path + "/";
            }
            return storagePath;
        }

        public async Task<ZXing.Result> ScanBarcodeWithAVCapture()
        {
            return null;
        }
    }
}
