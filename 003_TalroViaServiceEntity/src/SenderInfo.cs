/*
 * Mirrors PickerInfo for the sending side, with person name, phone and code plus station name,
 * address and phone; Ec_Express holds one.
 */
namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class SenderInfo
    {
        public string PersonName { get; set; }
        public string PersonTel { get; set; }
        public string PersonCode { get; set; }
        public string StationName { get; set; }
        public string StationAddress { get; set; }
        public string StationTel { get; set; }
    }
}
