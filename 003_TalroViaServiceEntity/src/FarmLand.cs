/*
 * Describes a farm-land listing, carried by protobuf-net, with rent prices, farmer contact, camera
 * and image maps, per-kind produce prices, land entries and room counts. Stored members hold the
 * data, and ProtoIgnore members derive what a front end shows. Tag gives the audit status, and
 * PromotionalRate decides promotion. Items supplies a random thumbnail, and Lands is searched by a
 * City marker for the planting, fish and fruit land. Data holds serialized child records that
 * Details restores through PbfHelper. FarmLandEx wraps one instance as Model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Generic;

namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class FarmLand
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string MId { get; set; }

        public string OId { get; set; }

        public string Title { get; set; }

        public string Desc { get; set; }

        /// <summary>
        /// Keyed by position objects whose Addr names the payload, and Details reads only the first
        /// entry. LbsPostion hashes by Addr and matches on Addr plus whole-degree coordinates, so
        /// keys that differ only in fractional degrees count as the same key.
        /// </summary>
        public IDictionary<LbsPostion, byte[]> Data { get; set; }
        /// <summary>
        /// 租金
        /// </summary>
        public double Price { get; set; }
        /// <summary>
        /// 每天租金
        /// </summary>
        public double Price2 { get; set; }

        public double PriceB { get; set; }

        public int Qty { get; set; }

        /// <summary>
        /// 管理类型
        /// </summary>
        public int ManageType { get; set; }

        /// <summary>
        /// A public field rather than a property; the contract's implicit-field setting takes
        /// fields into account.
        /// </summary>
        public int PayType;

        /// <summary>
        /// 摄像头
        /// </summary>
        public IDictionary<string, string> IdItems { get; set; }


        public IDictionary<string, string> Items { get; set; }

        public IDictionary<string, IDictionary<string, string>> Actives { get; set; }


        public LbsPostion Loc { get; set; }

        /// <summary>
        /// 农户姓名
        /// </summary>
        public string FarmerName { get; set; }

        /// <summary>
        /// 农户电话
        /// </summary>
        public string FarmerTel { get; set; }

        /// <summary>
        /// 客服电话
        /// </summary>
        public string CsTel { get; set; }

        /// <summary>
        /// 农户电话
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string Tel2 { get; set; }

        /// <summary>
        /// 评分
        /// </summary>
        public int Score { get; set; }

        /// <summary>
        /// 农户菜价
        /// </summary>
        public double VegePrice { get; set; }

        /// <summary>
        /// 渔户出售价格
        /// </summary>
        public double FishPrice { get; set; }

        /// <summary>
        /// 果农出售价格
        /// </summary>
        public double FruitPrice { get; set; }


        /// <summary>
        /// 活动利率
        /// </summary>
        public double PromotionalRate { get; set; }

        [ProtoBuf.ProtoIgnore]
        public bool IsPromotion { get { return !IsNormal; } }

        /// <summary>
        /// PromotionalRate above zero means promotion, and zero or below means normal, as
        /// IsPromotion and IsNormal read it.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public bool IsNormal { get { return PromotionalRate <= 0; } }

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
        /// 土地
        /// </summary>
        public List<LbsPostion> Lands { get; set; }

        /// <summary>
        /// RoomCount and HallCount feed HouseType: 2 rooms and 1 hall give "2室1厅".
        /// </summary>
        public int RoomCount { get; set; }
        public int HallCount { get; set; }
        public int BedCount { get; set; }
        /// <summary>
        /// 最多居住人数
        /// </summary>
        public int RoomerCount { get; set; }
        public double Area { get; set; }
        public double Rental { get; set; }

        /// <summary>
        /// 销量
        /// </summary>
        public int SaleCount { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public double SaleAmount { get; set; }

        /// <summary>
        /// The renter, the rental period and the share values below are object-only state marked
        /// ProtoIgnore.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string RenterId { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public DateTime? StartT { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public DateTime? EndT { get; set; }

        /// <summary>
        /// 分享收益百分比
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public int ShareRate { get; set; }
        [ProtoBuf.ProtoIgnore]
        public double ShareMoney { get; set; }

        #region 前端使用属性

        /// <summary>
        /// Audit state code: 1 means listed, 0 awaiting audit and -1 delisted. The status flags and
        /// DisplayStatus below read it.
        /// </summary>
        public int Tag { get; set; }

        /// <summary>
        /// Picks a random value from Items, or returns null when Items is null or empty. When Lands
        /// is null or empty, an index of 1 is replaced by 0. With three items, that leaves only the
        /// first or third value reachable, and the first twice as likely.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string Thumbnail
        {
            get
            {
                if (Items != null && Items.Count > 0)
                {
                    int randomIndex = new Random().Next(Items.Count);
                    if (Lands == null || Lands.Count <= 0)
                    {
                        if (randomIndex == 1)
                        {
                            randomIndex = 0;
                        }
                    }
                    // The index applies to the Values order as this dictionary enumerates it.
                    return Items.Values.ToList()[randomIndex];
                }
                return null;
            }
        }


        /// <summary>
        /// Restores child records from the first Data entry, but only when that key's Addr equals
        /// Title. Otherwise, or when Data is null or empty, it returns null. Later entries in Data
        /// are never consulted.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public IEnumerable<FarmLand> Details
        {
            get
            {
                if (Data != null && Data.Count > 0)
                {
                    if (Data.First().Key.Addr == Title)
                    {
                        return System.PbfHelper.DeSerialize<IEnumerable<FarmLand>>(Data.First().Value);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 是否有种植业生产相关的种类
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public bool HasVege { get { return VegeLand != null; } }

        /// <summary>
        /// Returns the first land whose City is "1", or null when there is none or Lands is null;
        /// HasVege tests this for null. FishLand and FruitLand below do the same with "2" and "3".
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public LbsPostion VegeLand
        {
            get
            {
                if (this.Lands == null) return null;
                return this.Lands.Where<LbsPostion>(o => { return o.City == "1"; }).FirstOrDefault();
            }
        }

        /// <summary>
        /// 是否有水产业生产相关的种类
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public bool HasFish { get { return FishLand != null; } }

        [ProtoBuf.ProtoIgnore]
        public LbsPostion FishLand
        {
            get
            {
                if (this.Lands == null) return null;
                return this.Lands.Where<LbsPostion>(o => { return o.City == "2"; }).FirstOrDefault();
            }
        }

        /// <summary>
        /// 是否有经济果物生产相关
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public bool HasFruit { get { return FruitLand != null; } }

        [ProtoBuf.ProtoIgnore]
        public LbsPostion FruitLand
        {
            get
            {
                if (this.Lands == null) return null;
                return this.Lands.Where<LbsPostion>(o => { return o.City == "3"; }).FirstOrDefault();
            }
        }

        /// <summary>
        /// 已上架
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public bool IsPublished { get { return this.Tag == 1; } }

        /// <summary>
        /// 待审核
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public bool IsWaitAudit { get { return this.Tag == 0; } }

        /// <summary>
        /// 已下架
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public bool IsRemoved { get { return this.Tag == -1; } }


        /// <summary>
        /// Uses the same mapping as the flags: 1, 0 and -1 get their labels, and any other Tag
        /// gives an empty string.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string DisplayStatus
        {
            get
            {
                string str = "";
                if (1 == this.Tag)
                {
                    str = "已上架";
                }
                else if (this.Tag == 0)
                {
                    str = "待审核";
                }
                else if (-1 == this.Tag)
                {
                    str = "已下架";
                }
                return str;
            }
        }
        /// <summary>
        /// 房型
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string HouseType { get { return RoomCount + "室" + HallCount + "厅"; } }

        /// <summary>
        /// ManageType 0 appends the per-day suffix, and any other value the per-month one. For
        /// example, Rental 200 with ManageType 0 gives "200/天".
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string RentalWithUnit
        {
            get
            {
                if (this.ManageType == 0)
                {
                    return Rental + "/天";
                }
                else
                {
                    return Rental + "/月";
                }
            }
        }
        #endregion

        public DateTime UpT { get; set; }

    }

    /// <summary>
    /// Wraps a FarmLand as Model; it has no parameterless constructor, so callers must pass the
    /// model.
    /// </summary>
    public class FarmLandEx
    {
        public FarmLandEx(FarmLand model)
        {
            Model = model;
        }

        public FarmLand Model { get; set; }
    }
}
