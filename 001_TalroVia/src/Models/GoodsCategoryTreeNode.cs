/*
 * Adds no members; all behaviour comes from the generic TreeNode base over EcDto.
 */
using System;
using TalroVia.Service.Entity;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalroVia.Models
{
    public class GoodsCategoryTreeNode : TreeNode<EcDto, GoodsCategoryTreeNode, string>, INotifyPropertyChanged
    {
    }
}
