namespace System
{
    /// <summary>
    /// Screen facts the layout needs; Width is 0 until the app has been laid out.
    /// </summary>
    public static class DeviceInfo
    {
        public static double Width { get; set; }
    }

    /// <summary>
    /// Platform service giving the device's id.
    /// </summary>
    public interface IDeviceInfo
    {
        string GetDeviceId();
    }
}
