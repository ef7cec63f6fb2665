/*
 * Tree node that pairs string-keyed items with string IDs.
 */
namespace System
{
    public class StrTreeNode : TreeNode<StrTreeItem, StrTreeNode, string> { }
}
