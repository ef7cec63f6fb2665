/*
 * Carries one advertisement for protobuf-net transfer: an ID, an image, a title, a link, a tag and
 * an AdTypes size value.
 */
namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class Ad
    {
        public int ID { get; set; }
        public string Img { get; set; }
        public string Title { get; set; }
        public string Href { get; set; }
        public string Tag { get; set; }
        public AdTypes AdType { get; set; }
    }
}
