/*
 * Holds the selection for an ExtendedTreeView and keeps each node's IsSelected flag matching
 * membership. Adding a node marks it selected, while removing or clearing unmarks it. The backing
 * list holds no duplicates and keeps insertion order, and ToArray returns a copy of it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using Calrerix.Studio.Core.Designers;

namespace Calrerix.Studio.Core.Controls
{
    public class SelectedTreeItemsCollection : ICollection<ISelectableTreeNode>
    {
        /// <summary>
        /// Exposes the owner as the base TreeView type, although only an ExtendedTreeView can be
        /// stored.
        /// </summary>
        public TreeView OwnerTree
        {
            [DebuggerStepThrough]
            get { return _ownerTree; }
        }
        
        ExtendedTreeView _ownerTree;
        List<ISelectableTreeNode> _list = new List<ISelectableTreeNode>();

        internal SelectedTreeItemsCollection(ExtendedTreeView ownerTree)
        {
            _ownerTree = ownerTree;
        }

        public void Add(ISelectableTreeNode item)
        {
            // Null items are ignored silently.
            if (item != null)
            {
                // The flag is set even when the node is already present, and only the duplicate
                // list entry is skipped.
                item.IsSelected = true;
                if (!_list.Contains(item)) _list.Add(item);
            }
        }

        public void Clear()
        {
            foreach (ISelectableTreeNode node in _list)
                if (node != null)
                    node.IsSelected = false;
            // Flags are cleared before the list is emptied, so no node is left marked selected
            // after Clear.
            _list.Clear();
        }

        public bool Contains(ISelectableTreeNode item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(ISelectableTreeNode[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ISelectableTreeNode item)
        {
            // The flag is cleared only for a current member. A null or absent item returns false
            // and leaves flags untouched.
            if (item != null)
                if (_list.Contains(item))
                    item.IsSelected = false;
            return _list.Remove(item);
        }

        /// <summary>
        /// This is the list's own enumerator, so changing the collection while enumerating throws.
        /// </summary>
        public IEnumerator<ISelectableTreeNode> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public ISelectableTreeNode[] ToArray()
        {
            return _list.ToArray();
        }
    }
}
