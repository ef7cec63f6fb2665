/*
 * Holds a geographic point with address parts and a distance text, serialized by protobuf-net.
 * FarmLand.Data and EcDto.DetailImgsData also use it as a dictionary key.
 */
namespace TalroVia.Service.Entity
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class LbsPostion
    {
        /// <summary>
        /// Takes longitude before latitude, the reverse of the property order below.
        /// </summary>
        public LbsPostion(double longitude, double latitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }
        public LbsPostion() { }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string Addr { get; set; }

        public string Province { get; set; }

        public string City { get; set; }

        public string District { get; set; }

        public string Distance { get; set; }

        /// <summary>
        /// Points are equal when Addr matches and the coordinates agree after truncation to whole
        /// degrees. So 116.9 and 116.1 match, as do -0.5 and 0.5.
        /// </summary>
        public override bool Equals(object obj)
        {
            var lbs = obj as LbsPostion;
            if (lbs == null)
            {
                return false;
            }
            if (this.Addr == lbs.Addr && (int)this.Longitude == (int)lbs.Longitude && (int)this.Latitude == (int)lbs.Latitude)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Hashes Addr alone, with null giving 0. This stays consistent with Equals, since equal
        /// points share Addr.
        /// </summary>
        public override int GetHashCode()
        {
            return Addr == null ? 0 : Addr.GetHashCode();
        }
    }
}
