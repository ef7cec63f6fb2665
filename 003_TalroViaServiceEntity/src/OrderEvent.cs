/*
 * Records an order's status at a point in time: an event ID, the order number, an OrderStatus and
 * a timestamp, as a protobuf-net contract.
 */
using System;

namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class OrderEvent
    {

        public long ID { get; set; }

        public string OrderNO { get; set; }

        public OrderStatus Status { get; set; }

        public DateTime EventTime { get; set; }
    }
}
