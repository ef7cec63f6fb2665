/*
 * Specialises SelectPopupPageVM to tree nodes whose items are TNative and keys TID.
 */
using Caliburn.Micro;
using System.Runtime.CompilerServices;

namespace System
{
    public class TreeItemPopupPageVM<TNative, TTreeNode, TID> : SelectPopupPageVM<TTreeNode> where TTreeNode : TreeNode<TNative, TTreeNode, TID>
    {
        public TreeItemPopupPageVM()
        {
        }
    }
}
