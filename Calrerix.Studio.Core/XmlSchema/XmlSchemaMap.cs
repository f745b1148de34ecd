/*
 * Holds a tree of schema elements and attributes rooted in one XmlDocument, with the map itself
 * acting as the document node and as owner schema of every node it creates. Load fills the tree
 * from a saved mapping document and binds node sources to the given controls. FromXML instead
 * derives the tree from a plain sample XML document. Both clear the map first and set IsLoading
 * while they run. GetXml writes every node's source back into the document before returning it,
 * and Changed reports edits to the tree and to the target system.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using Calrerix.Studio.Core.Designers;
namespace Calrerix.Studio.Core.XmlSchema
{
	public class XmlSchemaMap : SchemaElement
	{
		private XmlDocument _xdocSchema;
		private TargetSystem _targetSystem;
		private bool _isLoading;
		private IList<Exception> _mappingExceptions;
		public XmlSchemaMap()
			: base(null, null, ESchemaNodeType.Document, null, new XmlDocument())
		{
			_xdocSchema = _xnode as XmlDocument;
			_ownerSchema = this;
			TargetSystem = new TargetSystem();
		}
		public XmlSchemaMap(string rootName, string rootNamespace)
			: this()
		{
			CreateAddElement(rootName, rootNamespace, this);
		}
		public TargetSystem TargetSystem
		{
			get { return _targetSystem; }
			set
			{
				// Moves the PropertyChanged handler from the old target system to the new one, so
				// edits inside the current target system raise both a TargetSystem property change
				// and Changed.
				if (_targetSystem != null)
				{
					_targetSystem.PropertyChanged -= targetSystem_PropertyChanged;
				}
				_targetSystem = value;
				if (_targetSystem != null)
				{
					_targetSystem.PropertyChanged += targetSystem_PropertyChanged;
				}
			}
		}
		private void targetSystem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged("TargetSystem");
			OnSchemaMapChanged();
		}
		public SchemaElement RootElement
		{
			get { return Nodes.HasElements ? Nodes.Elements[0] : null; }
		}
		public override SchemaElement ParentElement
		{
			get { return null; }
		}
		public bool IsLoading
		{
			get { return _isLoading; }
		}
		public bool IsTargetSystemSet
		{
			get { return _targetSystem != null && !_targetSystem.IsEmpty; }
		}
		public event EventHandler Loaded;
		private void OnSchemaLoaded()
		{
			if (Loaded != null) Loaded(this, EventArgs.Empty);
		}
		public event SchemaMapChangedEventHandler Changed;
		internal void OnSchemaMapChanged(FrameworkElement oldControl,
			FrameworkElement newControl, SchemaNode node)
		{
			SchemaMapChangedEventHandler sm = Changed;
			sm?.Invoke(this,
				new SchemaMapChangedEventArgs(oldControl, newControl, node));
		}
		internal void OnSchemaMapChanged()
		{
			SchemaMapChangedEventHandler sm = Changed;
			sm?.Invoke(this, new SchemaMapChangedEventArgs());
		}
		public SchemaElement CreateAddElement(string name, string nameSpace, SchemaElement parentElement)
		{
			// A parent that is the map itself means a root element, which goes through the
			// overload that allows only one root.
			if (parentElement == this)
				return CreateAddElement(name, nameSpace);
			return new SchemaElement(name, nameSpace, parentElement, _xdocSchema) { OwnerSchema = this };
		}
		public SchemaElement CreateAddElement(string name, string nameSpace)
		{
			if (Nodes.Count > 0)
				throw new InvalidOperationException("XmlSchemaMap can have only one root element!");
			return new SchemaElement(name, nameSpace, this, _xdocSchema) { OwnerSchema = this };
		}
		public SchemaAttribute CreateAddAttribute(string name, string nameSpace, SchemaElement parentElement)
		{
			return new SchemaAttribute(name, nameSpace, parentElement) { OwnerSchema = this };
		}
		public void Clear()
		{
			Nodes.Clear();
			// The node list and the underlying document are cleared together to keep them in step.
			// When Load or FromXML call this, Changed fires with IsLoading already true.
			_xdocSchema.RemoveAll();
			OnSchemaMapChanged();
		}
		public IList<Exception> Load(XmlDocument xdocSchema, ControlInfoCollection controls)
		{
			if (xdocSchema == null)
				throw new ArgumentNullException("xdocSchema");
			// Node errors are collected rather than thrown; the list is returned only when it has
			// entries, otherwise null.
			_mappingExceptions = new List<Exception>();
			_isLoading = true;
			Clear();
			// The given document replaces the map's own, so later edits and GetXml work on the
			// caller's document object.
			_xnode = (_xdocSchema = xdocSchema);
			try
			{
				LoadAddElement(xdocSchema.DocumentElement, this, controls);
			}
			finally
			{
				_isLoading = false;
			}
			OnSchemaLoaded();
			return (_mappingExceptions.Count > 0) ? _mappingExceptions : null;
		}
		public void FromXML(XmlDocument xdocSchema)
		{
			if (xdocSchema == null)
				throw new ArgumentNullException("xdocSchema");
			_isLoading = true;
			Clear();
			MapAddElement(xdocSchema.DocumentElement, this);
			_isLoading = false;
			OnSchemaLoaded();
		}
		public XmlSchemaMap CloneMap()
		{
			var sxmMap = new XmlSchemaMap();
			sxmMap.Namespace = Namespace;
			sxmMap.DefaultValue = DefaultValue;
			sxmMap.CloneAddElement(RootElement, sxmMap);
			// The target system is copied into a new instance, so edits to the clone's target
			// system do not reach this map.
			if (_targetSystem != null)
			{
				sxmMap.TargetSystem = new XmlSchema.TargetSystem()
				{
					Name = _targetSystem.Name,
					Uid = _targetSystem.Uid
				};
			}
			return sxmMap;
		}
		public XmlDocument GetXml()
		{
			// Sources are written into the document nodes first, so the returned document reflects
			// the current mappings.
			UpdateSource(RootElement);
			return _xdocSchema;
		}
		public void UnmapNodes(FrameworkElement control)
		{
			UnmapNodes(control, RootElement);
		}
		public void UnmapAll()
		{
			UnmapAll(RootElement);
		}
		public void VerifySchema()
		{
			RootElement.VerifySource();
		}
		public override string ToString()
		{
			return "[SchemaDocument]";
		}
		private void MapAddElement(XmlNode xnode, SchemaElement parentElement)
		{
			// Only element nodes produce schema elements; text, comments and other node kinds are
			// skipped when the recursion reaches them.
			if (xnode == null) return;
			if (xnode.NodeType == XmlNodeType.Element)
			{
				SchemaElement selem = CreateAddElement(xnode.LocalName, xnode.NamespaceURI, parentElement);
				foreach (XmlNode xchild in xnode.ChildNodes)
				{
					// Only the first text child sets the default value; it is trimmed unless the
					// element itself carries xml:space="preserve".
					if (xchild is XmlText)
					{
						bool hasSpace = XmlHelper.GetAttrValue(xnode, "xml:space") == "preserve";
						selem.DefaultValue = hasSpace ? xchild.Value : xchild.Value.Trim();
						break;
					}
				}
				foreach (XmlAttribute xattr in xnode.Attributes)
				{
					// An xsi:nil attribute sets IsNillable instead of becoming a schema attribute.
					// Namespace declarations and xml:space are dropped, and every other attribute
					// becomes a schema attribute with its value as default.
					if (xattr.LocalName == NIL_ATTR
							&& xattr.NamespaceURI == "http://www.w3.org/2001/XMLSchema-instance")
					{
						selem.IsNillable = XmlConvert.ToBoolean(xattr.Value);
					}
					else if (xattr.LocalName != "xmlns" && xattr.Prefix != "xmlns" && xattr.Name != "xml:space")
					{
						var sattr = CreateAddAttribute(xattr.LocalName, xattr.NamespaceURI, selem);
						sattr.DefaultValue = xattr.Value;
					}
				}
				foreach (XmlNode xchild in xnode.ChildNodes)
				{
					MapAddElement(xchild, selem);
				}
			}
		}
		/// <summary>
		/// Each saved node is parsed by its own constructor against the controls, and a mapping
		/// error there is recorded rather than stopping the load. Children must be named
		/// NODENAME_ELEM or NODENAME_ATTR; any other child throws ArgumentException.
		/// </summary>
		private void LoadAddElement(XmlNode xnode, SchemaElement parentElement, ControlInfoCollection controls)
		{
			var newNode = new SchemaElement(xnode, controls);
			if (newNode.MappingError != null)
			{
				_mappingExceptions.Add(newNode.MappingError);
			}
			newNode.OwnerSchema = this;
			parentElement.Nodes.Add(newNode);
			foreach (XmlNode xchild in xnode.ChildNodes)
			{
				switch (xchild.LocalName)
				{
					case NODENAME_ELEM:
						LoadAddElement(xchild, newNode, controls);
						break;
					case NODENAME_ATTR:
						var newAttr = new SchemaAttribute(xchild, controls);
						newAttr.OwnerSchema = this;
						newNode.Nodes.Add(newAttr);
						if (newAttr.MappingError != null)
						{
							_mappingExceptions.Add(newAttr.MappingError);
						}
						break;
					default:
						throw new ArgumentException("XmlNode of unknown SchemaNode type!");
				}
			}
		}
		internal void CloneAddElement(SchemaNode srcNode, SchemaElement dstParentElement)
		{
			if (srcNode == null) return;
			if (srcNode.NodeType == ESchemaNodeType.Attribute)
			{
				var newAttr = CreateAddAttribute(srcNode.NodeName, srcNode.Namespace, dstParentElement);
				if (srcNode.Source != null)
				{
					newAttr.Source = srcNode.Source.Clone();
				}
				newAttr.DefaultValue = srcNode.DefaultValue;
			}
			else
			{
				var newElem = CreateAddElement(srcNode.NodeName, srcNode.Namespace, dstParentElement);
				if (srcNode.Source != null)
				{
					newElem.Source = srcNode.Source.Clone();
				}
				newElem.DefaultValue = srcNode.DefaultValue;
				newElem.IsNillable = ((SchemaElement)srcNode).IsNillable;
				// Children are copied depth-first and keep their order under the new element.
				foreach (SchemaNode child in ((SchemaElement)srcNode).Nodes)
				{
					CloneAddElement(child, newElem);
				}
			}
		}
		private void UnmapNodes(FrameworkElement control, SchemaNode node)
		{
			if (node == null) return;
			// Compares by reference, so only nodes bound to this exact control object are
			// unmapped; attributes have no children and end the recursion.
			if (node.Source != null && node.Source.Element == control)
			{
				node.Source = null;
			}
			if (node.NodeType == ESchemaNodeType.Element)
			{
				foreach (SchemaNode child in ((SchemaElement)node).Nodes)
				{
					UnmapNodes(control, child);
				}
			}
		}
		private void UnmapAll(SchemaNode node)
		{
			if (node == null) return;
			node.Source = null;
			if (node.NodeType == ESchemaNodeType.Element)
			{
				foreach (SchemaNode child in ((SchemaElement)node).Nodes)
				{
					UnmapAll(child);
				}
			}
		}
		private void UpdateSource(SchemaNode node)
		{
			if (node == null) return;
			// Each node writes its source, source type and source XPath before its children, so
			// the whole tree is covered depth-first.
			node.WriteSource();
			node.WriteSourceType();
			node.WriteSourceXPath();
			if (node is SchemaElement)
			{
				foreach (SchemaNode child in ((SchemaElement)node).Nodes)
				{
					UpdateSource(child);
				}
			}
		}
	}
}
