/*
 * Reports whether a service operation succeeded, with a message, as a protobuf-net contract.
 */
namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class CommonResult
    {


        public bool IsSuccess { get; set; }



        public string Msg { get; set; }


    }
}
