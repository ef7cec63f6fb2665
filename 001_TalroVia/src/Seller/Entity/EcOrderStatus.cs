using System;
using TalroVia.Service.Entity;

namespace TalroVia.Seller.Entity
{
    /// <summary>
    /// Marked Flags, yet most values are plain sequence numbers, so combining them with | does not
    /// give separate states.
    /// </summary>
    [Flags]
    public enum EcOrderStatus
    {
        /// <summary>
        /// 待付款
        /// </summary>
        NonPayment = 0,
        /// <summary>
        /// 已支付，待出单
        /// </summary>
        Paymented = 1,
        /// <summary>
        /// 已出单，待揽件
        /// </summary>
        ToGetGood2 = 2,
        /// <summary>
        /// 已揽件，揽件员承认收到
        /// </summary>
        ToConfirm3 = 3,
        /// <summary>
        /// 买家确认
        /// </summary>
        ToComment4 = 4,
        /// <summary>
        /// 用户申请退款
        /// </summary>
        HasDispute = 5,
        /// <summary>
        /// 交易成功
        /// </summary>
        Finished = 6,
        /// <summary>
        /// 退款处理中
        /// </summary>
        Refunded = 32,
        /// <summary>
        /// 全部
        /// </summary>
        All = 39,
        /// <summary>
        /// 待收货
        /// </summary>
        WaitReceive = ToConfirm3,
        /// <summary>
        /// 38, 37, 39 and 34 are filter values, not steps in the 0 to 6 sequence.
        /// </summary>
        WaitComment = 38,
        Tuihuan = 37,
        /// <summary>
        /// 显示ReOrder按钮规则1
        /// </summary>
        CanReOrder = 34
    }
}
