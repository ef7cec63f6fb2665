/*
 * Holds a generic identified record with a name, code, description, quantity, position and a map
 * of named byte payloads, serialized by protobuf-net. Equality looks only at Id, Code and Name.
 */
using System.Collections.Generic;

namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class BaseDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string Desc { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int Qty { get; set; }

        public LbsPostion Loc { get; set; }

        public IDictionary<string, byte[]> Data { get; set; }

        /// <summary>
        /// Two records match when Id, Code and Name are equal strings; Qty, Loc, Desc and Data play
        /// no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            var dto = obj as BaseDto;
            if (dto == null)
            {
                return false;
            }
            if (this.Id == dto.Id && this.Code == dto.Code && this.Name == dto.Name)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Hashes the concatenation of the same three fields, so records that are Equals always
        /// share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return (Id + Code + Name).GetHashCode();
        }
    }
}
