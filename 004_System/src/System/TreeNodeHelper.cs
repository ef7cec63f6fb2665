/*
 * Turns a flat list of items that point to their parent by ID into a tree of nodes. For each
 * matching item it recurses to collect the items whose parent ID equals that item's ID. ToInt
 * fixes the type arguments for integer items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace System
{
    public static class TreeNodeHelper
    {
        public static IEnumerable<TTreeNode> BuildTree<TNative, TTreeNode, TID>(this IEnumerable<TNative> datas
            , Func<TNative, TID> parentIDGetter
            , Func<TNative, TID> idGetter
            , TID pid = default(TID)
            , Func<TNative, bool> expPIdNull = null)
            where TTreeNode : TreeNode<TNative, TTreeNode, TID>, new()
        {
            if (datas == null)
                return null;

            Func<TNative, bool> expPid = x => parentIDGetter(x) == null;
            Func<TNative, bool> filterExpId = x => idGetter(x) == null;
            // For value-type keys such as int, pid is never null, so roots are always matched by
            // Equals against pid. expPIdNull applies only at the top level and only with a null
            // pid.
            if (pid != null)
            {
                expPid = x => parentIDGetter(x) != null && parentIDGetter(x).Equals(pid);
                filterExpId = x => idGetter(x) != null && idGetter(x).Equals(pid);
            }
            else if (expPIdNull != null)
            {
                expPid = expPIdNull;
            }

            // Built once into a list, so every enumeration sees the same nodes and their selection
            // state.
            return datas.Where(expPid).Select(d =>
            {
                var tmp = new TTreeNode();
                tmp.Data = d;
                tmp.ID = idGetter(d);
                tmp.PID = pid;
                // Example: items {ID 1, PID 0} and {ID 2, PID 1} with pid 0 give node 1. Its Subs
                // hold node 2, whose Parent is item 1, the first item whose ID equals that pid.
                tmp.Subs = BuildTree<TNative, TTreeNode, TID>(datas, parentIDGetter, idGetter, idGetter(d));
                tmp.Parent = datas.FirstOrDefault(filterExpId);
                return tmp;
            }).ToList();
        }

        public static IEnumerable<IntTreeNode> ToInt(this IEnumerable<IntTreeItem> datas
            , Func<IntTreeItem, int> parentIDGetter
            , Func<IntTreeItem, int> idGetter
            , int pid = default(int))
        {
            return datas.BuildTree<IntTreeItem, IntTreeNode, int>(parentIDGetter, idGetter, pid);
        }
    }
}
