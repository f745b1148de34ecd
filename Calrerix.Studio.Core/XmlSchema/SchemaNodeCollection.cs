/*
 * Keeps a schema element's children in three structures: one ordered list, a separate element
 * list, and an attribute dictionary keyed by formatted name. Add places attributes ahead of
 * elements. Each insert, replace and removal is mirrored into the owner element's XML node using
 * the same index, and each one raises CollectionChanged with that index. Inserting also sets the
 * node's ParentElement and owner schema; the node's ParentElement setter calls back into Contains
 * and Add, so both sides must stay in step. Attributes added through Add are watched, so a rename
 * or namespace change moves them to their new key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

using Calrerix.Studio.Core.Properties;

namespace Calrerix.Studio.Core.XmlSchema
{
	/// <summary>
	/// An indexed list of the child nodes of a schema element. Attributes are kept before elements
    /// and are additionally indexed by their formatted name.
	/// </summary>
	public class SchemaNodeCollection : ICollection<SchemaNode>, IEnumerable<SchemaNode>, IEnumerable, IList<SchemaNode>, INotifyCollectionChanged
	{
		#region Fields

        /// <summary>
        /// This list is the master order used for indexing, enumeration and XML placement.
        /// </summary>
        private List<SchemaNode>                _nodeList;
        private List<SchemaElement>             _elements;
        private Dictionary<string, SchemaAttribute> _attrs;
		private SchemaElement _ownerElement;

		#endregion

		#region Constructors

		internal SchemaNodeCollection(SchemaElement ownerElement)
		{
			_ownerElement = ownerElement;
            _nodeList     = new List<SchemaNode>();
            _elements     = new List<SchemaElement>();
            _attrs        = new Dictionary<string, SchemaAttribute>();
        }

		#endregion

		#region Methods


		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">The node to be added.</param>
		public void Add(SchemaNode item)
		{
			if (item == null) 
				throw new ArgumentNullException("item");
			// Adding the same node twice throws instead of creating a second entry.
			if (_nodeList.Contains(item))
				throw new ArgumentException("The SchemaNode is already in the collection.");
			if (item.OwnerSchema != null && _ownerElement.OwnerSchema != item.OwnerSchema)
				throw new ArgumentException(Resources.ErrNodeCollDiffSchemas);

			int idx = -1;
			switch (item.NodeType)
			{
				case ESchemaNodeType.Element:
					var el = item as SchemaElement;
					// Elements always go to the end. For example, with 2 attributes and 3
					// elements, the new element gets index 5.
					idx = _nodeList.Count;
					_elements.Add(el);
					_nodeList.Add(el);
					break;
				case ESchemaNodeType.Attribute:
					// Attributes go at the end of the attribute block, at the index equal to the
					// dictionary count. For example, with 2 attributes and 3 elements, the new
					// attribute lands at index 2, ahead of every element.
					idx = _attrs.Count;
					_attrs[item.FormatName()] = item as SchemaAttribute;
					_nodeList.Insert(idx, item);
					break;
				default:
					// A Document node cannot be a child.
					throw new Exception(string.Format(Resources.ErrNodeCollBadNodeType, item.NodeType));
			}

			// Insert new node into XML document (elements to end, attributes between)
			InsertXmlNode(idx, item);
			// Only attributes are watched, because only their dictionary keys derive from name and
			// namespace.
			if (item.NodeType == ESchemaNodeType.Attribute)
				item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(NewNode_PropertyChanged);

			// notify
			OnCollectionChanged(NotifyCollectionChangedAction.Add, idx, item);
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
            // Child elements are cleared first, so whole subtrees are disposed and their XML
            // detached before this level's nodes.
            foreach (var e in _elements)
                e.Nodes.Clear();

			foreach (var n in _nodeList)
				n.Dispose();

			_attrs.Clear();
            _elements.Clear();
            _nodeList.Clear();

            // notify
			OnCollectionChangedReset();
		}

		/// <summary>
		/// Does the collection contain the node.
		/// </summary>
		/// <param name="item">The node to search for.</param>
		/// <returns></returns>
		public bool Contains(SchemaNode item)
		{
			return _nodeList.Contains(item);
		}

		/// <summary>
		/// Copy values into the array starting from the array index.
		/// </summary>
		/// <param name="array">The array to fill.</param>
		/// <param name="arrayIndex">The start of copying from the list into the array.</param>
		public void CopyTo(SchemaNode[] array, int arrayIndex)
		{
			_nodeList.CopyTo(array, arrayIndex);
		}

        /// <summary>
        /// Gets the number of nodes in the collection.
        /// </summary>
        public int Count
        {
            get { return _nodeList.Count; }
        }

        /// <summary>
        /// Is this collection read-only.
        /// </summary>
        public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Remove a node from the collection.
		/// </summary>
		/// <param name="item">The node to remove.</param>
		/// <returns></returns>
		public bool Remove(SchemaNode item)
		{
			if (item == null) 
				throw new ArgumentNullException("item");

			// The index is taken before anything is removed, because the Remove event reports the
			// node's old position.
			int idx = _nodeList.IndexOf(item);
			if (idx < 0)
				return false;

			switch (item.NodeType)
			{
				case ESchemaNodeType.Element:
					_elements.Remove(item as SchemaElement);
					break;
				case ESchemaNodeType.Attribute:
					_attrs.Remove(item.FormatName());
					item.PropertyChanged -= NewNode_PropertyChanged;
					break;
			}

			// Only the XML node is detached here. The node is not disposed, unlike in RemoveAt, so
			// its mapping and XML node are kept.
			if (item.XNode.ParentNode != null)
				item.XNode.ParentNode.RemoveChild(item.XNode);
			bool output = _nodeList.Remove(item);
			item.ParentElement = null;

            // notify
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, idx, item);

			return output;
		}

		/// <summary>
		/// Gets the index of the node in the collection.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public int IndexOf(SchemaNode item)
		{
			return _nodeList.IndexOf(item);
		}

		/// <summary>
		/// Inserts a node into the collection.
		/// </summary>
		/// <param name="index">Index of the insert.</param>
		/// <param name="item">The node to insert.</param>
		public void Insert(int index, SchemaNode item)
		{
			// An index equal to Count appends. Unlike Add, the node goes exactly at the given
			// index, so the caller must keep attributes ahead of elements.
			if (index > _nodeList.Count)
				throw new IndexOutOfRangeException(string.Format(Resources.ErrNodeCollIdxOOR, item.NodeType));


			switch (item.NodeType)
			{
				case ESchemaNodeType.Element:
					// The element list position is the index minus the attribute count, clamped to
					// the element list. For example, index 4 with 2 attributes and 5 elements
					// gives position 2.
					int ei = Math.Max(Math.Min(index - _attrs.Count, _elements.Count), 0);
					_elements.Insert(ei, item as SchemaElement);
					break;
                case ESchemaNodeType.Attribute:
                    _attrs[item.FormatName()] = item as SchemaAttribute;
                    break;
			}

			_nodeList.Insert(index, item);
			// Insert new node into XML document (elements to end, attributes between)
			InsertXmlNode(index, item);
			
            OnCollectionChanged(NotifyCollectionChangedAction.Add, index, item);
		}

		/// <summary>
		/// Removes a node at a specified index.
		/// </summary>
		/// <param name="index">Index of the node to remove.</param>
		public void RemoveAt(int index)
		{
			// The event is raised before Dispose and the list removal, so handlers still find the
			// node at that index. Dispose detaches its XML node.
			var node = _nodeList[index];
            if (node is SchemaElement)
                _elements.Remove(node as SchemaElement);
            else 
                _attrs.Remove(node.FormatName());

			OnCollectionChanged(NotifyCollectionChangedAction.Remove, index, node);
			node.Dispose();
			_nodeList.RemoveAt(index);
		}


		/// <summary>
		/// Gets or sets the node at a specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public SchemaNode this[int index]
		{
			get { return _nodeList[index]; }
			set
			{
				// Assigning null removes the entry at that index.
				if (value == null)
				{
					RemoveAt(index);
					return;
				}

				var oldItem = _nodeList[index];
				if (_ownerElement.OwnerSchema != value.OwnerSchema)
					throw new ArgumentException(Resources.ErrNodeCollDiffSchemas);
				switch (value.NodeType)
				{
					case ESchemaNodeType.Element:
						// A replacement must have the same type as the node already in that slot.
						if (_nodeList[index].NodeType != ESchemaNodeType.Element)
							throw new ArgumentException(Resources.ErrNodeCollDiffTypes);
						_elements[_elements.IndexOf(oldItem as SchemaElement)] = value as SchemaElement;
						break;
					case ESchemaNodeType.Attribute:
						if (_nodeList[index].NodeType != ESchemaNodeType.Attribute)
							throw new ArgumentException(Resources.ErrNodeCollDiffTypes);
                            _attrs.Remove(oldItem.FormatName());
                            _attrs[value.FormatName()] = value as SchemaAttribute;
						break;
				}

				// The XML node is swapped in place before the list entry, so both keep the same
				// position.
				SetXmlNode(index, value);
				_nodeList[index] = value;
				OnCollectionChangedReplace(value, oldItem, index);
			}
		}

		/// <summary>
		/// Gets an enumerator that iterates throug a collenction.
		/// </summary>
		/// <returns></returns>
		public IEnumerator<SchemaNode> GetEnumerator()
		{
			return _nodeList.GetEnumerator();
		}

		/// <summary>
		/// Gets an enumerator that iterates throug a collenction.
		/// </summary>
		/// <returns></returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _nodeList.GetEnumerator();
		}

		#region Aditional methods

		/// <summary>
		/// Gets whether there are any attributes in the collection.
		/// </summary>
		public bool HasAttributes
		{
            get { return _attrs.Count > 0; }
		}

		/// <summary>
		/// Gets whether there are any nodes in the collection.
		/// </summary>
		public bool HasNodes
		{
			get { return _nodeList.Count > 0; }
		}

		/// <summary>
		/// Gets whether there are elements in the collection.
		/// </summary>
		public bool HasElements
		{
            get { return _elements.Count > 0; }
		}

        /// <summary>
        /// Gets the list of element nodes.
        /// </summary>
        internal List<SchemaElement> Elements
        {
            get { return _elements; }
        }

        /// <summary>
        /// Gets the list of attruibtes.
        /// </summary>
        internal Dictionary<string, SchemaAttribute> Attributes
        {
            get { return _attrs; }
        }

        /// <summary>
        /// Gets the index of an element within the collection of elements. This can be different than the
        /// index within the entire collection of children-nodes.
        /// </summary>
        /// <param name="item">The element.</param>
        /// <returns></returns>
        public int IndexOfElement(SchemaElement item)
        {
            return _elements.IndexOf(item);
        }

		/// <summary>
		/// Returns the attribute with a given name and namespace or null if not found.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="namespaceName"></param>
		/// <returns></returns>
        internal SchemaAttribute GetAttribute(string name, string namespaceName)
        {
            SchemaAttribute attr = null;
            // For example, the name id with no namespace looks up the key @id.
            string key = SchemaNode.FormatName(name, namespaceName, true);
            _attrs.TryGetValue(key, out attr);
            return attr;
        }

        /// <summary>
        /// Gets whether an attribute with the given name and namespace exists.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <param name="namespaceName">The xmlns of the node.</param>
        /// <returns></returns>
        internal bool HasAttribute(string name, string namespaceName)
        {
            return _attrs.ContainsKey(SchemaNode.FormatName(name, namespaceName, true));
        }

        #endregion

        #endregion

		#region Private methods

		private void InsertXmlNode(int index, SchemaNode newNode)
		{
			var parentNode = _ownerElement.XNode;

			// A node already owned by a different schema is rejected. A node with no owner schema
			// takes the owner element's schema.
			if (newNode.OwnerSchema != null && _ownerElement.OwnerSchema != newNode.OwnerSchema)
				throw new ArgumentException(Resources.ErrNodeCollDiffSchemas);

			// ChildNodes returns null for an index past the last child, and InsertBefore with a
			// null reference appends at the end.
			if (index > -1)
				parentNode.InsertBefore(newNode.XNode, parentNode.ChildNodes[index]);
			else
				parentNode.InsertAfter(newNode.XNode, parentNode.LastChild);

			newNode.ParentElement = _ownerElement;
			if (newNode.OwnerSchema == null)
				newNode.OwnerSchema = _ownerElement.OwnerSchema;
		}

		private void SetXmlNode(int index, SchemaNode newNode)
		{
			var oldNode = _nodeList[index];

			// Unlike insertion, a node with no owner schema is rejected here unless the owner
			// element also has none.
			if (_ownerElement.OwnerSchema != newNode.OwnerSchema)
				throw new ArgumentException(Resources.ErrNodeCollDiffSchemas);

			oldNode.XNode.ParentNode.ReplaceChild(newNode.XNode, oldNode.XNode);
			newNode.ParentElement = _ownerElement;
		}

		private void ReplaceAttrNode(SchemaAttribute attrNode)
		{
			// The old key was built from the old name and is no longer known, so entries are found
			// by value. Every key pointing at this attribute is dropped from a snapshot, then the
			// attribute is re-added under its current FormatName.
			var vals = _attrs.ToArray();
			for (int i = vals.Length - 1; i >= 0 ; i--)
				if (vals[i].Value == attrNode)
					_attrs.Remove(vals[i].Key);

			_attrs[attrNode.FormatName()] = attrNode;
		}

		#endregion

		#region INotifyCollectionChanged

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		private void OnCollectionChanged(NotifyCollectionChangedAction action, int index, object item)
		{
			if (CollectionChanged != null)
			{
				// The index given is the position in the node list, which matches the order in the
				// XML.
				var e = new NotifyCollectionChangedEventArgs(action, item, index);
                CollectionChanged.Invoke(this, e);
			}
		}

		private void OnCollectionChangedReplace(object newItem, object oldItem, int index)
		{
			if (CollectionChanged != null)
			{
				var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem, index);
                CollectionChanged.Invoke(this, e);
			}
		}

		private void OnCollectionChangedReset()
		{
			if (CollectionChanged != null)
			{
				var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                CollectionChanged.Invoke(this, e);
			}
		}

		private void NewNode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
            // these are saved as dictionary values they need to be updated when changed
            // because the dictinary keys are derived from those
			switch (e.PropertyName)
			{
				case "NodeName":
				case "Namespace":
					var attr = sender as SchemaAttribute;
					if (attr != null)
						ReplaceAttrNode(attr);
					break;
			}
		}

		#endregion
	
	}
}
