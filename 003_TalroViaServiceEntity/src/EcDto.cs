/*
 * Describes a product or shop listing, carried by protobuf-net, with pricing, shipping, review,
 * seller and location fields. Stored members hold the raw state, and ProtoIgnore members derive
 * display values from it. Tag drives the audit-status flags and label, and PromotionalPrice
 * decides promotion versus normal pricing. Items supplies the thumbnail, and Data holds serialized
 * child listings that Details rebuilds through PbfHelper. The caller fills Expresses, which feeds
 * LastTraces and ExpressHeight for a tracking view. Equality rests on Id, Code, Name and Tel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Generic;
using System.Linq;

namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class EcDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string Desc { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int Qty { get; set; }

        public LbsPostion Loc { get; set; }

        /// <summary>
        /// Maps a title to a protobuf-serialized sequence of child EcDto records; Details looks up
        /// the entry keyed by this listing's Title, or by its Name when Title is empty.
        /// </summary>
        public IDictionary<string, byte[]> Data { get; set; }
        /// <summary>
        /// 是否拼团正在进行中	
        /// </summary> 
        public bool IsGroupSales { get; set; }

        /// <summary>
        /// 拼团结束日期
        /// </summary>
        public DateTime GroupStopDate {get;set;}
        /// <summary>
        /// 购买按钮可见性
        /// </summary>
        public bool GroupBtnVisibile { get { return  !IsGroupSales; } }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool Checked { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public double Price { get; set; }
        /// <summary>
        /// 费用金额
        /// </summary>
        public double Price0 { get; set; }

        /// <summary>
        /// 免邮一件
        /// </summary>
        public double FreePost { get; set; }

        /// <summary>
        /// 邮费价格
        /// </summary>
        public double PostPrice { get; set; }


        /// <summary>
        /// Post ID
        /// </summary>
        public string PId { get; set; }

        /// <summary>
        /// 类型名称
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 子类型名称
        /// </summary>
        public string Sub { get; set; }

        public DateTime Upt { get; set; }

        /// <summary>
        /// Audit state code read by IsPublished, IsWaitAudit, IsRemoved and DisplayStatus, which
        /// recognize the values 1, 0 and -1.
        /// </summary>
        public int Tag { get; set; }

        /// <summary>
        /// 订单数
        /// </summary>
        public int N { get; set; }

        /// <summary>
        /// 质量价格整体评分
        /// </summary>
        public float Rate { get; set; }

        /// <summary>
        /// 评论数
        /// </summary>
        public int CmtN { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// 监督举报电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime T2 { get; set; }

        /// <summary>
        /// 图片字典
        /// </summary>
        public IDictionary<string, string> Items { get; set; }

        /// <summary>
        /// 经营位置
        /// </summary>
        public LbsPostion Loc2 { get; set; }

        /// <summary>
        /// 经营地址
        /// </summary>
        public string Addr { get; set; }

        /// <summary>
        /// 商店
        /// </summary>
        public bool IsShop { get; set; }
        /// <summary>
        /// SKU
        /// </summary>
        public bool IsSku { get { return !IsShop; } }

        /// <summary>
        /// Returns the Value of the first entry that Items enumerates, or null when Items is null
        /// or empty.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string Thumbnail
        {
            get
            {
                if (this.Items != null && this.Items.Count > 0)
                {
                    return this.Items.FirstOrDefault().Value;
                }
                return null;

            }
        }


        [ProtoBuf.ProtoIgnore]
        public bool IsPublished
        {
            get
            {
                return Tag == 1;
            }
        }
        [ProtoBuf.ProtoIgnore]
        public bool IsWaitAudit
        {
            get
            {
                return Tag == 0;
            }
        }
        [ProtoBuf.ProtoIgnore]
        public bool IsRemoved
        {
            get
            {
                return Tag == -1;
            }
        }


        /// <summary>
        /// Maps Tag to a label: 1 to listed, 0 to awaiting audit and -1 to delisted; any other
        /// value yields an empty string.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string DisplayStatus
        {
            get
            {
                string str = "";
                if (1 == Tag)
                {
                    str = "已上架";
                }
                else if (Tag == 0)
                {
                    str = "待审核";
                }
                else if (-1 == Tag)
                {
                    str = "已下架";
                }
                return str;
            }
        }

        public bool IsFarmProduct { get; set; }

        /// <summary>
        /// Uses Title as the Data key, or Name when Title is null or empty. For example, Title ""
        /// and Name "X" look up Data["X"]. Returns null when Data is null, empty or lacks that key.
        /// Each read deserializes again, so callers get new objects every time.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public IEnumerable<EcDto> Details
        {
            get
            {
                string title = string.IsNullOrEmpty(this.Title) ? this.Name : this.Title;
                if (this.Data != null && this.Data.Count > 0 && this.Data.Keys.Contains(title))
                {
                    return PbfHelper.DeSerialize<IEnumerable<EcDto>>(this.Data[title]);
                }
                return null;
            }
        }

        /// <summary>
        /// Line total: Qty times the unit Price, plus the fee Price0. For example, Qty 3, Price 10
        /// and Price0 5 give 35.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public double Amount { get { return Qty * Price + Price0; } }

        /// <summary>
        /// Unit price plus fee, without the quantity: Price 10 and Price0 5 give 15.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public double PriceAll { get { return Price + Price0; } }

        /// <summary>
        /// Matches on Id, Code, Name and Tel. GetHashCode uses only the first three, which still
        /// gives equal records equal hashes.
        /// </summary>
        public override bool Equals(object obj)
        {
            var dto = obj as EcDto;
            if (dto == null)
            {
                return false;
            }
            if (this.Id == dto.Id && this.Code == dto.Code && this.Name == dto.Name && this.Tel == dto.Tel)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return (Id + Code + Name).GetHashCode();
        }

        /// <summary>
        /// 商家结算价
        /// </summary>
        public double SalerPrice { get; set; }

        /// <summary>
        /// 产地
        /// </summary>
        public string ProducingArea { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string SalerName { get; set; }
        /// <summary>
        /// 联系人电话
        /// </summary>
        public string SalerTel { get; set; }

        /// <summary>
        /// 利润分层比例
        /// </summary>
        public double Percent1 { get; set; }

        /// <summary>
        /// 利润分层比例
        /// </summary>
        public double Percent2 { get; set; }

        public string CsTel { get; set; }
        /// <summary>
        /// 评分
        /// </summary>
        public int Score { get; set; }

        /// <summary>
        /// A positive value marks the listing as on promotion; zero or below means normal pricing,
        /// as IsNormal and IsPromotion read it.
        /// </summary>
        public double PromotionalPrice { get; set; }

        [ProtoBuf.ProtoIgnore]
        public bool IsPromotion { get { return !IsNormal; } }

        [ProtoBuf.ProtoIgnore]
        public bool IsNormal { get { return PromotionalPrice <= 0; } }

        /// <summary>
        /// Joins Loc.Province with Loc.District minus its last character, or returns an empty
        /// string when Loc, Province or District is missing. For example, Province "P" and District
        /// "QR" give "PQ"; a one-character District contributes nothing.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string Area { get { return Loc != null && !string.IsNullOrEmpty(Loc.Province) && !string.IsNullOrEmpty(Loc.District) ? Loc.Province + Loc.District.Substring(0, Loc.District.Length - 1) : ""; } }

        /// <summary>
        /// Set by the caller on the object rather than taken from the contract; LastTraces reads
        /// it.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public IEnumerable<Ec_Express> Expresses { get; set; }

        /// <summary>
        /// Collects the first Trace of each express that has any and writes that express's position
        /// in Expresses into the Trace's Remark. For Expresses [a with none, b with two], the
        /// result is b's first trace with Remark "1". The Trace objects are the ones the expresses
        /// hold, so their Remark changes in place. Returns an empty list, not null, when Expresses
        /// is null.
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
                        // below, which keeps each Remark equal to the express position.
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

        [ProtoBuf.ProtoIgnore]
        public int ExpressHeight
        {
            get
            {
                // Fifty per collected trace, so three traces give 150. Each read re-runs
                // LastTraces, which rewrites the Remark values again.
                return this.LastTraces.Count() * 50;
            }
        }
        /// <summary>
        /// Share percentage and amount live only on the object and are marked ProtoIgnore, as are
        /// the poor-family and detail-image members below.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public int ShareRate { get; set; }
        [ProtoBuf.ProtoIgnore]
        public double ShareMoney { get; set; }

        /// <summary>
        /// 是否贫困户
        /// </summary>
        public bool IsPoor { get; set; }

        /// <summary>
        /// 贫困户描述
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string PoorFamilyDesc { get; set; }

        /// <summary>
        /// 贫困户图片
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public IDictionary<string, string> PoorFamilyImgs { get; set; }

        /// <summary>
        /// 详情图片
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public IDictionary<LbsPostion, byte[]> DetailImgsData { get; set; }

        /// <summary>
        /// 详情图片
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public IDictionary<string, string> DetailImgs { get; set; }
        [ProtoBuf.ProtoIgnore]
        public string SendService { get; set; }
        [ProtoBuf.ProtoIgnore]
        public string HelpDesk { get; set; }


    }
}
