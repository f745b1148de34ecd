/*
 * Holds the child items of a project item and raises CollectionChanged for every change, so bound
 * views can follow it. With auto-sort on, Add places each item at the position GetSortedIndex
 * computes: folders come before other items, and each kind is ordered by Name. ReinsertItem moves
 * an item again after a property that affects that order changes. Insert and the indexer setter
 * place items exactly where asked, even when auto-sort is on. Turning AutoSortsItems on later does
 * not reorder items already present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// Collection of project items
    /// </summary>
    public class ProjectItemCollection : ICollection<ProjectItemBase>, IEnumerable<ProjectItemBase>, IEnumerable, 
        IList<ProjectItemBase>, INotifyCollectionChanged
    {
        #region Constructor
        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        public ProjectItemCollection()
        {
            _items = new List<ProjectItemBase>();
        }

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        /// <param name="autoSortItems">true to make the collection auto sort items, folders first then the items</param>
        public ProjectItemCollection(bool autoSortItems)
            : this()
        {
            _autoSortItems = autoSortItems;
        }

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        /// <param name="owner">Owner of the collection</param>
        /// <param name="autoSortItems">true to make the collection auto sort items, folders first then the items</param>
        internal ProjectItemCollection(ProjectItemBase owner, bool autoSortItems)
            : this(autoSortItems)
        {
            _owner = owner;
        }
        #endregion

        #region ProjectItemCollection
        /// <summary>
        /// Reinserts item in case properties that affect auto-sort change
        /// </summary>
        /// <param name="item">Item to reinsert</param>
        internal void ReinsertItem(ProjectItemBase item)
        {
            // Does nothing for unsorted collections or for items not in this one. A move is raised
            // as a Remove followed by an Add, never as a single Move, and only when the position
            // actually changes.
            if (!_autoSortItems)
                return;

            int oldindex;
            int index = GetSortedIndex(item, out oldindex);
            if (oldindex == -1)
                return;

            if (oldindex != index)
            {
                // time to resort
                _items.RemoveAt(oldindex);
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, oldindex, item);

                _items.Insert(index, item);
                OnCollectionChanged(NotifyCollectionChangedAction.Add, index, item);
            }
        }

        /// <summary>
        /// Scans from the start and stops at the first entry that item belongs before, so the
        /// result assumes the list is already sorted. The name comparison is case-sensitive and
        /// culture-aware. Examples with [FolderA, FolderC, b.txt]: a folder named B stops at
        /// FolderC and gets index 1; a file named a passes both folders and stops at b.txt, getting
        /// index 2.
        /// </summary>
        private int GetSortedIndex(ProjectItemBase item, out int oldIndex)
        {
            ProjectItemBase pi;
            int i = 0;
            bool isFolder = item is ProjectItemFolder;

            oldIndex = _items.IndexOf(item);
            for (; i < _items.Count; i++)
            {
                pi = _items[i];

                // A folder stops at the first non-folder. Otherwise names are compared only
                // between two folders or between two non-folders, which is why a file never stops
                // at a folder.
                if ((isFolder && !(pi is ProjectItemFolder)) || // folder is not greater then file
                    (isFolder || !(pi is ProjectItemFolder)) && // two items of the same kind
                    string.Compare(item.Name, pi.Name, false) < 0)
                    // if the old item is less then current one, then the insert
                    break;
            }

            // When item is already in the list ahead of the found spot, removing it first shifts
            // later entries down by one, so the index drops by one. Example: in [a, c, d], a is
            // renamed to e. The scan ends at 3, since e does not compare below itself; oldIndex 0
            // is below 3, so the index becomes 2. Removing and then inserting yields [c, d, e].
            if (oldIndex >= 0 && oldIndex < i)
                i--;

            return i;
        }
        #endregion

        #region ICollection<ProjectItemBase> Members
        /// <summary>
        /// Adds an item to the collection
        /// </summary>
        /// <param name="item">New item to add</param>
        public void Add(ProjectItemBase item)
        {
            // Rejecting null and items already present keeps each item at most once, which
            // IndexOf-based lookups in ReinsertItem and Remove rely on.
            if (item == null)
                throw new ArgumentNullException("item");

            if (_items.Contains(item))
                throw new ArgumentException("The 'item' is already in the collection.");

            int index = 0;

            if (_autoSortItems)
            {
                int i;

                // The out index is -1 here because duplicates were rejected above, so no
                // adjustment applies.
                index = GetSortedIndex(item, out i);
                _items.Insert(index, item);
            }
            else
            {
                _items.Add(item);
                index = _items.Count - 1;
            }

            // Both branches report the position where the item actually landed.
            OnCollectionChanged(NotifyCollectionChangedAction.Add, index, item);
        }

        /// <summary>
        /// Clears the collection
        /// </summary>
        public void Clear()
        {
            _items.Clear();
            // A single Reset event is raised instead of one Remove per item.
            OnCollectionChangedReset();
        }

        /// <summary>
        /// Gets whether the item is in the collection
        /// </summary>
        /// <param name="item">Item to look for</param>
        /// <returns>true if the item is in the collection, otherwise <c>false</c></returns>
        public bool Contains(ProjectItemBase item)
        {
            return _items.Contains(item);
        }

        /// <summary>
        /// Copies collection contents to an array
        /// </summary>
        /// <param name="array">Array to copy contents to</param>
        /// <param name="arrayIndex">The index of the first index in the array to copy items to</param>
        public void CopyTo(ProjectItemBase[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes an item from the collection
        /// </summary>
        /// <returns><c>true</c> if the item has been removed, otherwise <c>false</c></returns>
        public bool Remove(ProjectItemBase item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            int index = _items.IndexOf(item);
            // An item that is not present returns false without raising any event, whereas a null
            // item throws.
            if (index < 0)
                return false;

            _items.RemoveAt(index);
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, index, item);

            return true;
        }
        #endregion

        #region IList<ProjectItemBase> Members

        /// <summary>
        /// Gets index of the item in the collection
        /// </summary>
        /// <param name="item">Item to get index of</param>
        public int IndexOf(ProjectItemBase item)
        {
            return _items.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item at specified position
        /// </summary>
        /// <param name="index">Index of the position</param>
        /// <param name="item">Item to insert</param>
        public void Insert(int index, ProjectItemBase item)
        {
            // Bypasses both auto-sort and the duplicate check, so the caller is responsible for
            // order and uniqueness.
            _items.Insert(index, item);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, index, item);
        }

        /// <summary>
        /// Removes an item at specified position
        /// </summary>
        /// <param name="index">Index of the item to remove</param>
        public void RemoveAt(int index)
        {
            ProjectItemBase item = _items[index];

            _items.RemoveAt(index);
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, index, item);
        }

        /// <summary>
        /// Gets or sets an item at specified position. Setting item to 'null' removes the item from the collection.
        /// </summary>
        public ProjectItemBase this[int index]
        {
            get { return _items[index]; }
            set
            {
                // Assigning null removes the item, so later entries shift down and Count drops by
                // one. Any other value replaces the item in place with a Replace event, with no
                // sorting or duplicate check.
                if (value == null)
                {
                    RemoveAt(index);
                    return;
                }

                ProjectItemBase oldItem = _items[index];
                _items[index] = value;
                OnCollectionChangedReplace(value, oldItem, index);
            }
        }

        #endregion

        #region IEnumerable<ProjectItemBase> Members

        public IEnumerator<ProjectItemBase> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Gets whether the collection has any child items
        /// </summary>
        public bool HasChildItems
        {
            get
            {
                return _items.Count > 0;
            }
        }

        /// <summary>
        /// Gets or set value indicates whether the collection should auto-order items type folder first then others.
        /// Default is 'false'
        /// </summary>
        public bool AutoSortsItems
        {
            get { return _autoSortItems; }
            // Changing the flag affects only later Add and ReinsertItem calls.
            set { _autoSortItems = value; }
        }

        #region INotifyCollectionChanged Members
        /// <summary>
        /// Occurs when collection content was changed
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Invokes CollectionChanged event
        /// </summary>
        /// <param name="action">Collection change action</param>
        /// <param name="index">Index at which the change occurs</param>
        /// <param name="item">Item that was added and/or removed</param>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, int index, object item)
        {
            // Handlers run synchronously on the calling thread, after the list has already
            // changed.
            if (CollectionChanged != null)
            {
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(action,
                    item, index);

                CollectionChanged(this, args);
            }
        }

        private void OnCollectionChangedReplace(object newItem, object oldItem, int index)
        {
            if (CollectionChanged != null)
            {
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Replace, newItem, oldItem, index);

                CollectionChanged(this, args);
            }
        }

        private void OnCollectionChangedReset()
        {
            if (CollectionChanged != null)
            {
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Reset);

                CollectionChanged(this, args);
            }
        }
        #endregion

        #region Private Data
        private List<ProjectItemBase> _items;
        private ProjectItemBase _owner;
        private bool _autoSortItems;
        #endregion

    }
}
