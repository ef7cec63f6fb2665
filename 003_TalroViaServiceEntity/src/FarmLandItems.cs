/*
 * Pairs up to two farm listings per row; HasItem2 tells whether Item2 is set.
 */
namespace TalroVia.Service.Entity
{
    public class FarmLandItems
    {

        public FarmLand Item1 { get; set; }

        public bool HasItem2 { get { return Item2 != null; } }


        public FarmLand Item2 { get; set; }

    }
}
