/*
 * One tracking step with accept time and station text; the LastTraces properties overwrite Remark
 * with an express index.
 */
namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class Trace
    {
        public string AcceptTime { get; set; }
        public string AcceptStation { get; set; }
        public string Remark { get; set; }

    }
}
