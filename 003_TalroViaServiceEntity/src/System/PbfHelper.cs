/*
 * Converts objects to and from protobuf-net byte arrays through a MemoryStream. EcDto.Details and
 * FarmLand.Details use DeSerialize on stored payloads.
 */
using System.Linq;
using System.IO;

namespace System
{
    public class PbfHelper
    {
        public static byte[] Serialize<T>(T t)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(ms, t);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Reads the whole array as a single message of type T.
        /// </summary>
        public static T DeSerialize<T>(byte[] content)
        {
            using (var ms = new System.IO.MemoryStream(content))
            {
                return ProtoBuf.Serializer.Deserialize<T>(ms);
            }
        }
    }
}
