namespace TalroVia.Models
{
    /// <summary>
    /// A region chosen in the region picker (or taken from the GPS fix).
    /// </summary>
    public class ChoicedRegion
    {
        public string ProvinceName { get; set; }
        public string CityName { get; set; }
        public string CountyName { get; set; }
        /// <summary>
        /// The whole address text.
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// The deepest area chosen.
        /// </summary>
        public RegionItem Region { get; set; }
        /// <summary>
        /// The point the address itself lies at.
        /// </summary>
        public RegionItem Region2 { get; set; }

        /// <summary>
        /// An area name with its coordinates, when known.
        /// </summary>
        public class RegionItem
        {
            public string AreaName { get; set; }
            public double? Lng { get; set; }
            public double? Lat { get; set; }
        }
    }
}
