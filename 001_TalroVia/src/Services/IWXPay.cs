using TalroVia.ViewModels;
using System;
using System.Threading.Tasks;


namespace TalroVia.Services
{
    /// <summary>
    /// 微信支付接口
    /// </summary>
    public interface IWXPay
    {
        /// <summary>
        /// 微信支付
        /// </summary>
        /// <param name="page">调用微信支付的Vm</param>
        /// <param name="title">支付名称</param>
        /// <param name="fee">支付金额</param>
        /// <returns></returns>
        Task<string> Pay(BaseVM page, string title, string fee = "1");
        /// <summary>
        /// 继续支付
        /// </summary>
        /// <param name="preId"></param>
        /// <returns></returns>
        Task<string> PayGo(string preId);
        /// <summary>
        /// Order id of the payment in progress, kept here so the platform side can read it when the
        /// result returns.
        /// </summary>
        string MyOrderId { get; set; }
        /// <summary>
        /// Raised to fetch the current order id; being Func&lt;string&gt;, only the last handler's
        /// value is returned.
        /// </summary>
        event Func<string> GoMyId;
    }
}
