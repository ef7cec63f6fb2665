/*
 * Serves the shared IKdApi interface on Android by passing express subscription and identification
 * calls, with their codes unchanged, to the static KdApiHelper.
 */
using TalroVia.Droid.Util;

[assembly: Xamarin.Forms.Dependency(typeof(TalroVia.Droid.Services.KdApiImpl))]
namespace TalroVia.Droid.Services
{
    public class KdApiImpl : TalroVia.Services.IKdApi
    {
        public string SubExpress(string ShipperCode, string LogisticCode)
        {
            return KdApiHelper.SubExpress(ShipperCode, LogisticCode);
        }

        public string IdentifyExpress(string LogisticCode)
        {
            return KdApiHelper.IdentifyExpress(LogisticCode);
        }
    }
}
