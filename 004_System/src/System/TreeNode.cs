/*
 * Tree node types. The non-generic base carries a bindable selection flag, and the generic
 * subclass adds the parent and own IDs, the parent item, the wrapped item and the child nodes.
 * Constraining TTreeNode to TreeNode lets Subs hold the concrete node type.
 */
using Caliburn.Micro;

namespace System
{
    public abstract class TreeNode<TNative, TTreeNode, TID> : TreeNode
        where TTreeNode : TreeNode
    {
        /// <summary>
        /// 该节点的父id
        /// </summary>
        public TID PID { get; set; }

        /// <summary>
        /// 该节点的id
        /// </summary>
        public TID ID { get; set; }

        /// <summary>
        /// 该节点的父元素
        /// </summary>
        public TNative Parent { get; set; }

        /// <summary>
        /// 该节点的关联数据
        /// </summary>
        public TNative Data { get; set; }

        /// <summary>
        /// 子节点
        /// </summary>
        public System.Collections.Generic.IEnumerable<TTreeNode> Subs { get; set; }
    }

    public class TreeNode : PropertyChangedBase
    {
        private bool _IsSelected;

        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            // Raises the change notification on every set, even when the value is unchanged.
            set
            {
                _IsSelected = value;
                this.NotifyOfPropertyChange("IsSelected");
            }
        }
    }
}
