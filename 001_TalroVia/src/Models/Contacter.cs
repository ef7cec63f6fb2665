namespace TalroVia.Models
{
    /// <summary>
    /// One entry of the device contact list.
    /// </summary>
    public class Contacter
    {
        public string Name { get; set; }
        public string Tel { get; set; }
    }
}
