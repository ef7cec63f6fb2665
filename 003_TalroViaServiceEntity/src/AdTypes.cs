namespace TalroVia.Service.Entity
{
    /// <summary>
    /// The numbers are fixed explicitly because EnumPassthru on Ad sends them as raw integers.
    /// </summary>
    [ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllFields)]
    public enum AdTypes
    {
        /// <summary>
        /// 小
        /// </summary>
        MobileAdSmall = 0,
        /// <summary>
        /// 中
        /// </summary>
        MobileAdMiddle = 1,
        /// <summary>
        /// 大
        /// </summary>
        MobileAdBig = 2
    }
}
