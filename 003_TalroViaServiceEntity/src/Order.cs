/*
 * Describes a delivery or shopping order in protobuf-net form: goods, prices, distances,
 * addresses, parties, timestamps, declared value, weight, fees and status. Expresses and the
 * courier and share details are ProtoIgnore state set on the object. LastTraces turns the express
 * list into one trace per shipment for display, in the same way as EcDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Generic;
using System.Linq;

namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class Order
    {
        public string Id { get; set; }

        public string OrderNO { get; set; }

        public string GoodsName { get; set; }

        /// <summary>
        /// Price, Price2, PriceB and DeclaredValue use decimal, while the fee fields further down
        /// use double.
        /// </summary>
        public decimal Price { get; set; }

        public decimal Price2 { get; set; }

        public long DistanceToMe { get; set; }

        public long DistanceToTarget { get; set; }

        public string FromAddr { get; set; }

        public string TargetAddr { get; set; }

        public int Time { get; set; }

        /// <summary>
        /// A public field rather than a property; the contract's implicit-field setting takes
        /// fields into account.
        /// </summary>
        public int PayType;

        /// <summary>
        /// OrderEvent carries the same OrderStatus type together with an OrderNO and an event time.
        /// </summary>
        public OrderStatus Status { get; set; }

        [ProtoBuf.ProtoIgnore]
        public IEnumerable<Ec_Express> Expresses { get; set; }

        /// <summary>
        /// Takes the first Trace of each express that has one and overwrites its Remark with that
        /// express's index in Expresses. Skipped expresses count toward the index, so [a with no
        /// traces, b with traces] yields one trace with Remark "1". Returns an empty list when
        /// Expresses is null.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public IEnumerable<Trace> LastTraces
        {
            get
            {
                List<Trace> traces = new List<Trace>();
                if (this.Expresses != null)
                {
                    int i = 0;
                    foreach (var item in this.Expresses)
                    {
                        // An express with null or empty Traces adds nothing, but i still advances
                        // below, which keeps Remark aligned with the express position.
                        if (item.Traces != null)
                        {
                            if (item.Traces.Count() > 0)
                            {
                                var trace = item.Traces.First();
                                trace.Remark = i + "";
                                traces.Add(trace);
                            }

                        }
                        i++;

                    }
                }
                return traces;
            }
        }

        /// <summary>
        /// Courier and third-party name and phone are object-only values kept out of the contract
        /// by ProtoIgnore.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public bool HasCourier { get; set; }
        [ProtoBuf.ProtoIgnore]
        public bool HasSb3 { get; set; }

        [ProtoBuf.ProtoIgnore]
        public string Sb3Name { get; set; }

        [ProtoBuf.ProtoIgnore]
        public string Sb3Tel { get; set; }

        [ProtoBuf.ProtoIgnore]
        public int ShareRate { get; set; }
        [ProtoBuf.ProtoIgnore]
        public double ShareMoney { get; set; }

        public string Sender { get; set; }

        public string Consignee { get; set; }

        public string DeliveryType { get; set; }

        public string Remark { get; set; }

        public string PayOId { get; set; }

        public decimal PriceB { get; set; }

        public int AddPrice { get; set; }

        public LbsPostion From { get; set; }

        public LbsPostion To { get; set; }

        public string FromTel { get; set; }

        public string ToTel { get; set; }

        public DateTime UpT { get; set; }
        public DateTime GetT { get; set; }
        /// <summary>
        /// Nullable, unlike UpT and GetT, so the absence of this time can be represented.
        /// </summary>
        public DateTime? OkT { get; set; }

        public decimal DeclaredValue { get; set; }

        public int Qty { get; set; }

        public double Weight { get; set; }

        public bool IsFree { get; set; }

        public string FreeDesc { get; set; }

        public string OId { get; set; }

        public int SendType { get; set; }

        public double DoorFee { get; set; }

        public string ExpressId { get; set; }
        public string ExpressDesc { get; set; }
        /// <summary>
        /// 助农专递
        /// </summary>
        public string ReferralCode { get; set; }
        /// <summary>
        /// 预付运费
        /// </summary>
        public double FPrice { get; set; }
        /// <summary>
        /// 导购餐
        /// </summary>
        public double CPrice { get; set; }
        /// <summary>
        /// 到付运费
        /// </summary>
        public double AccountFPrice { get; set; }
        /// <summary>
        ///到付导购餐金额
        /// </summary>
        public double AccountCPrice { get; set; }

        /// <summary>
        /// 附加费用点数
        /// </summary>
        public int AddCount { get; set; }
        /// <summary>
        /// 总附加费用
        /// </summary>
        public double TotalDPrice { get; set; }

        /// <summary>
        /// 送货费用附加金额
        /// </summary>
        public int FarAddPrice { get; set; }
        /// <summary>
        /// 导购餐附加金额
        /// </summary>
        public int CusDPrice { get; set; }

        /// <summary>
        /// 导购餐附加描述
        /// </summary>
        public string CusDPriceDesc { get; set; }

        /// <summary>
        /// 费用支付方式
        /// </summary>
        public int DPricePayFlag { get; set; }
        /// <summary>
        /// 商家编号
        /// </summary>
        public string DMId { get; set; }
        /// <summary>
        /// 订单编号
        /// </summary>
        public string DOId { get; set; }

        public int Score { get; set; }
    }
}
