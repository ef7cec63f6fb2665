/*
 * Order states as bit flags that can be combined; All, 0x7f, sets every bit from Paied through
 * Finished.
 */
namespace TalroVia.Service.Entity
{
    using ProtoBuf;
    using System;

    [Flags, ProtoContract(AsReferenceDefault=true, ImplicitFields=ImplicitFields.AllFields, EnumPassthru=true)]
    public enum OrderStatus
    {
        /// <summary>
        /// Zero, so it carries no bit.
        /// </summary>
        New,
        Paied,
        Geted,
        Picked = 4,
        Deliveried = 8,
        Dispute = 0x10,
        Comment = 0x20,
        Finished = 0x40,
        All = 0x7f
    }
}
