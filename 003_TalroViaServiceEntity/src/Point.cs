/*
 * Records one points entry for protobuf-net transfer: an ID, a PointTypes kind, a numeric value, a
 * time and a description.
 */
using System;

namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class Point
    {
        public string ID { get; set; }
        public PointTypes PointType { get; set; }
        public double Value { get; set; }
        public DateTime Time { get; set; }
        public string Desc { get; set; }
    }
}
