/*
 * Exposes the Umeng WBShareCallBackActivity under a fixed Java class name, adding no behaviour of
 * its own.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Com.Umeng.Socialize.Media;

namespace com.galvador.bt
{
    [Activity(Name = "com.galvador.bt.WBShareActivity")]
    public class WBShareActivity : WBShareCallBackActivity
    {
    }
}
