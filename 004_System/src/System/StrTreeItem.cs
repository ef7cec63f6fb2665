/*
 * Same shape as IntTreeItem, but with string ID and parent ID.
 */
namespace System
{
    public class StrTreeItem
    {
        public string ID { get; set; }
        public string PID { get; set; }
        public string Name { get; set; }
    }
}
