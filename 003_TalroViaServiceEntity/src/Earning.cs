/*
 * Pairs a telephone number with an earnings amount for protobuf-net transfer.
 */
namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class Earning
    {
        public string Tel { get; set; }
        public double Earnings { get; set; }
    }
}
