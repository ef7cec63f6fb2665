// Stand-in for the Baidu location SDK binding (Com.Baidu.Location), written from the Android head's
// calls only. Start() starts the client; each RequestLocation() of a started client delivers, on the
// main thread, a network fix (LocType 161) of a fixed test position to the registered listeners,
// with its address when the option asks for it.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Com.Baidu.Location
{
    public class BDLocation : Java.Lang.Object
    {
        public int LocType { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string AddrStr { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public string Street { get; set; }
    }

    public abstract class BDAbstractLocationListener : Java.Lang.Object
    {
        public abstract void OnReceiveLocation(BDLocation location);
    }

    public class LocationClientOption : Java.Lang.Object
    {
        /// <summary>Milliseconds between fixes the client delivers by itself (not done here: fixes come on request).</summary>
        public int ScanSpan { get; set; }

        internal bool IsNeedAddress { get; private set; }

        /// <summary>A fix carries its address only when asked for.</summary>
        public void SetIsNeedAddress(bool isNeed) => IsNeedAddress = isNeed;
    }

    public class LocationClient : Java.Lang.Object
    {
        readonly List<BDAbstractLocationListener> listeners = new List<BDAbstractLocationListener>();

        public LocationClient(Context context)
        {
        }

        public LocationClientOption LocOption { get; set; }

        public bool IsStarted { get; private set; }

        public void RegisterLocationListener(BDAbstractLocationListener listener) => listeners.Add(listener);

        public void Start() => IsStarted = true;

        /// <summary>0 when a fix is on its way, 1 when the client is not started.</summary>
        public int RequestLocation()
        {
            if (!IsStarted)
                return 1;
            var fix = new BDLocation { LocType = 161, Latitude = 30.274085, Longitude = 120.155070 };
            if (LocOption?.IsNeedAddress == true)
            {
                fix.AddrStr = "中国浙江省杭州市西湖区文三路";
                fix.Province = "浙江省";
                fix.City = "杭州市";
                fix.District = "西湖区";
                fix.Street = "文三路";
            }
            Looper.MainLooper.Post(() => listeners.ForEach(l => l.OnReceiveLocation(fix)));
            return 0;
        }
    }
}
