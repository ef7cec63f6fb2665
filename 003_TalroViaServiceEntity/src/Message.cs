/*
 * Holds a user message with a numeric ID, subject, body text, creation time and read flag for
 * protobuf-net transfer.
 */
using System;

namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class Message
    {

        public long MessageID { get; set; }

        public string Subject { get; set; }

        public string Ctx { get; set; }

        public DateTime CreatedOn { get; set; }

        public bool IsReaded { get; set; }

    }
}
