// Stand-in for the Alipay SDK binding (Com.Alipay.Sdk.App.PayTask), written from the Android head's
// calls only. Billing stays unpaid: a payment is answered "cancelled by the user" (resultStatus 6001)
// unless a test sets Paid; an empty order is answered "failed" (4000).
using Android.App;

namespace Com.Alipay.Sdk.App
{
    public class PayTask : Java.Lang.Object
    {
        /// <summary>A payment is answered as paid only when a test sets this.</summary>
        public static bool Paid { get; set; }

        public PayTask(Activity activity)
        {
        }

        /// <summary>Blocks like the SDK until the payment page answers; never null.</summary>
        public string Pay(string orderInfo, bool isShowPayLoading)
        {
            if (string.IsNullOrEmpty(orderInfo))
                return "resultStatus={4000};memo={订单信息为空};result={}";
            return Paid ? "resultStatus={9000};memo={};result={" + orderInfo + "}" : "resultStatus={6001};memo={用户中途取消};result={}";
        }
    }
}
