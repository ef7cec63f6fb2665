/*
 * Holds one shipment's tracking result. It has merchant and order IDs, the carrier's code and
 * name, a waybill number, a success flag with a reason, a state, a callback address, trace
 * entries, an estimated delivery time, and picker and sender details. EcDto and Order each hold a
 * sequence of these and read the first entry of each Traces for display.
 */
using System.Collections.Generic;

namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class Ec_Express
    {
        /// <summary>
        /// 电商ID
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string EBusinessID { get; set; }

        /// <summary>
        /// 订单编号
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string OrderCode { get; set; }

        /// <summary>
        /// 快递公司简称
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string ShipperCode { get; set; }

        /// <summary>
        /// 快递公司
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string ShipperName { get; set; }

        /// <summary>
        /// 物流单号
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string LogisticCode { get; set; }

        /// <summary>
        /// 成功与否
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public bool Success { get; set; }

        /// <summary>
        /// 失败原因
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string Reason { get; set; }
        /// <summary>
        /// 物流状态: 2-在途中,3-签收,4-问题件
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string State { get; set; }

        /// <summary>
        /// 通知地址
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string CallBack { get; set; }

        /// <summary>
        /// Consumed by EcDto.LastTraces and Order.LastTraces, which take the first element and
        /// overwrite its Remark with this express's index.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public IEnumerable<Trace> Traces { get; set; }


        [ProtoBuf.ProtoIgnore]
        public string EstimatedDeliveryTime { get; set; }

        [ProtoBuf.ProtoIgnore]
        public PickerInfo PickerInfo { get; set; }

        [ProtoBuf.ProtoIgnore]
        public SenderInfo SenderInfo { get; set; }
    }
}
