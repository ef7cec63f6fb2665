/*
 * Byte-backed point categories, implicitly numbered from Regist = 0 to LandOrder = 7.
 */
namespace TalroVia.Service.Entity
{
    public enum PointTypes : byte
    {
        Regist,
        Order,
        Evaluate,
        TiXian,
        CongZi,
        EcOrder,
        Referral,
        LandOrder
    }
}
