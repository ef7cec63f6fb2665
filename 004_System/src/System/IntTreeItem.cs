/*
 * Plain record holding an integer ID, a parent ID and a name.
 */
namespace System
{
    public class IntTreeItem
    {
        public int ID { get; set; }
        public int PID { get; set; }
        public string Name { get; set; }
    }
}
