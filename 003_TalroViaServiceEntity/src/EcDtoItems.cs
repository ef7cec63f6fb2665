/*
 * Holds one or two listings per row; HasItem2 reports whether Item2 is set.
 */
namespace TalroVia.Service.Entity
{
    public class EcDtoItems
    {

        public EcDto Item1 { get; set; }

        public bool HasItem2 { get { return Item2 != null; } }


        public EcDto Item2 { get; set; }

    }
}
