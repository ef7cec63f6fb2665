namespace TalroVia.Models
{
    /// <summary>
    /// A located position with its address (Baidu reverse geocoding / location SDK).
    /// </summary>
    public class BaiduJsonGetAddressFromPositionResult
    {
        public string Formatted_Address { get; set; }
        public LocationModel Location { get; set; }
        public AddressComponent AddressComponent { get; set; }
    }

    public class LocationModel
    {
        public double Lng { get; set; }
        public double Lat { get; set; }
    }

    public class AddressComponent
    {
        public string Province { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public string Street { get; set; }
    }

    /// <summary>
    /// The "result" of a coordinate lookup (Baidu geocoder); names match the JSON keys.
    /// </summary>
    public class BaiduJson_LngLat_Result
    {
        public LocationModel location { get; set; }
        public int precise { get; set; }
        public int confidence { get; set; }
        public string level { get; set; }
    }
}
