/*
 * Registers an IDeviceInfo for the Xamarin.Forms DependencyService whose GetDeviceId returns the
 * same empty string on every call.
 */
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(System.DeviceInfoBadu))]
namespace System
{
    public class DeviceInfoBadu : IDeviceInfo
    {
        public string GetDeviceId()
        {
            return "";
        }
    }
}
