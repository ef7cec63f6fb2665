// Stand-ins for the Android parts of the plugins the head initialises: Plugin.Toasts
// (ToastNotificatorImplementation shows a toast on the device), ZXing.Net.Mobile's Android platform
// and permission handler, and FFImageLoading's Android renderer; written from the head's calls only.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    public class ToastNotificatorImplementation : IToastNotificator
    {
        /// <summary>Every toast shown ("title: description"), Android toasts included.</summary>
        public static readonly List<string> Shown = Android.Widget.Toast.Shown;

        public static void Init(object activity)
        {
        }

        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration)
        {
            Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, title + ": " + description, Android.Widget.ToastLength.Long).Show();
            return Task.FromResult(true);
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        /// <summary>The scanner page needs no renderer here.</summary>
        public static void Init()
        {
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        /// <summary>The scanner asks for no permission here, so no answer is awaited.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}

namespace FFImageLoading.Forms.Droid
{
    public class CachedImageRenderer
    {
        /// <summary>CachedImage needs no renderer here.</summary>
        public static void Init()
        {
        }
    }
}
