/*
 * Tree node that pairs integer-keyed items with integer IDs.
 */
namespace System
{
    public class IntTreeNode : TreeNode<IntTreeItem, IntTreeNode, int> { }
}
