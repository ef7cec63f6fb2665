/*
 * A region tree of names and coordinates, loaded from JSON embedded in this assembly;
 * ProtoContract also lets protobuf-net serialise every field and keep shared references.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using System.Reflection;
using ProtoBuf;
using TalroVia.Services;

namespace TalroVia.Models
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, AsReferenceDefault = true)]
    public class Region
    {
        public string AreaName { get; set; }
        public decimal Lng { get; set; }
        public decimal Lat { get; set; }
        public IEnumerable<Region> Children { get; set; }

        /// <summary>
        /// 获取区域JSON
        /// </summary>
        /// <returns></returns>
        public async static Task<IEnumerable<Region>> GetAll()
        {
            // Parsing runs on a thread-pool thread, and each call re-reads and re-parses the whole
            // resource, with nothing cached.
            var furResult = await Task.Run<IEnumerable<Region>>(() =>
            {
                // An unmatched resource name yields a null stream, which the StreamReader
                // constructor rejects.
                using (var iStrm = typeof(Region).GetTypeInfo().Assembly.GetManifestResourceStream("TalroVia.Region.json"))
                {
                    using (var iStrmReader = new StreamReader(iStrm))
                        return JsonConvert.DeserializeObject<IEnumerable<Region>>(iStrmReader.ReadToEnd());
                }
            });
            return furResult;
        }
    }
}
