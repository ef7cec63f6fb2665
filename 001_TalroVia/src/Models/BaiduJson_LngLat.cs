/*
 * JSON reply shape: an integer status plus a nested result object.
 */
using Newtonsoft.Json;

namespace TalroVia.Models
{
    public class BaiduJson_LngLat
    {
        public int status { get; set; }
        public BaiduJson_LngLat_Result result { get; set; }
    }
}
