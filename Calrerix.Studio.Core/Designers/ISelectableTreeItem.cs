/*
 * Contracts for a selectable tree: each node has a selection flag, a name, a parent branch and
 * Clone, while a branch also lists, adds, inserts and removes child nodes, including inserts by
 * index or next to an existing child node.
 */
using System.Collections.Generic;

namespace Calrerix.Studio.Core.Designers
{
    public interface ISelectableTreeNode
    {
        bool IsSelected { get; set; }
        string NodeName { get; }
        ISelectableTreeBranch ParentNode { get; }

        ISelectableTreeNode Clone();
    }

    public interface ISelectableTreeBranch : ISelectableTreeNode
	{
		IEnumerable<ISelectableTreeNode> GetChildNodes();
        void AddChildren(IEnumerable<ISelectableTreeNode> nodes);
		void InsertChildren(int index, IEnumerable<ISelectableTreeNode> items);
        void InsertChildrenAbove(ISelectableTreeNode node, IEnumerable<ISelectableTreeNode> chidlNodes);
        void InsertChildrenUnder(ISelectableTreeNode node, IEnumerable<ISelectableTreeNode> childNodes);
		void RemoveChild(ISelectableTreeNode item);
	}	
}
