/*
 * Describes a posted info entry for protobuf-net transfer. It carries contact details, an
 * InfoType, a quantity, a price, start and end positions and times, and a reference position.
 */
using System;

namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class Info_Dto
    { 
        /// <summary>
        /// 终端编号,由服务器生成
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }
        public string Tel { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The integer value of Type drives IsCarUI below.
        /// </summary>
        public InfoType Type { get; set; }

        public string Desc { get; set; }

        /// <summary>
        /// 人数或座位数
        /// </summary>
        public int Qty { get; set; }

        public double Price { get; set; }
        public LbsPostion From { get; set; }

        public LbsPostion To { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime End { get; set; }

        public LbsPostion OurLBS { get; set; }

        /// <summary>
        /// True only for InfoType values 10 through 19: 12 gives true, while 9 and 20 give false.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public bool IsCarUI { get { return (int)Type > 9 && (int)Type < 20; } }

    }
}
