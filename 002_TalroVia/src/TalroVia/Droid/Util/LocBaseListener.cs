using System;
using Com.Baidu.Location;

namespace TalroVia.Droid.Util
{
    /// <summary>
    /// Baidu location listener that hands every fix to GetLocEvent.
    /// </summary>
    public class LocBaseListener : BDAbstractLocationListener
    {
        public event Action<BDLocation> GetLocEvent;

        public override void OnReceiveLocation(BDLocation location)
        {
            GetLocEvent?.Invoke(location);
        }

        /// <summary>
        /// A fix every scanSpan ms, with the address (MainActivity reads AddrStr and its parts).
        /// </summary>
        public LocationClientOption GetOption(int scanSpan)
        {
            var option = new LocationClientOption();
            option.ScanSpan = scanSpan;
            option.SetIsNeedAddress(true);
            return option;
        }
    }
}
