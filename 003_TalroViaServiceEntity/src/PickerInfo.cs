/*
 * Holds the pickup side of a shipment: the person's name, phone and code, and the station's name,
 * address and phone. Ec_Express carries one.
 */
namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class PickerInfo
    {
        public string PersonName { get; set; }
        public string PersonTel { get; set; }
        public string PersonCode { get; set; }
        public string StationName { get; set; }
        public string StationAddress { get; set; }
        public string StationTel { get; set; }
    }
}
