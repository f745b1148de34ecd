/*
 * Forms the common node of the project tree. Each item holds its parent, an owned child
 * collection, names, icons, an editor and a modified flag, and it raises change notifications
 * through the inherited SetValue. A rename goes from Text through validation to Name. A Name
 * change renames linked children, asks the parent's collection to reinsert the item, and raises
 * NameChanged. Modified marks move up to ancestors when set and down to children when cleared.
 * Read and Write map items to XML elements and recurse through ReadChildren and WriteChildren.
 * Subclasses override the name hooks, paths, invalid characters and serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Exceptions;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// Encapsulates a basic definition of a project item
    /// that is visible as a leaf on a project tree.
    /// </summary>
	public class ProjectItemBase : BaseObject
    {
		#region Fields.

		// Property constants.
		public const string PropertyNameName = "Name";
		/// <summary>
		/// These keys name the properties in change notifications. Name, DisplayName and
		/// Description also serve as the XML attribute names in Read and Write.
		/// </summary>
		public const string PropertyNameDisplayName = "DisplayName";
		public const string PropertyNameText = "Text";
		public const string PropertyNameDescription = "Description";
		public const string PropertyNamePath = "Path";
		public const string PropertyNameIcon = "Icon";
		public const string PropertyNameIconOverlay = "IconOverlay";
		public const string PropertyNameToolTip = "ToolTip";
		public const string PropertyNameIsIconAlt = "IsIconAlt";
		public const string PropertyNameEditor = "Editor";

		/// <summary>
		/// A parent item of this item.
		/// </summary>
		private ProjectItemBase _parent;

		/// <summary>
		/// _Name is the internal name and _Text the name shown to users. EvaluateItemName and
		/// EvaluateItemText convert between them; here both simply return the other value, and
		/// subclasses may add parts such as an extension.
		/// </summary>
		protected string _Name, _DisplayName, _Text, _Description;
        protected ProjectType _projectType;
        protected ITabDocument _editorCtrl;

        private ProjectItemCollection _childItems;
        private ImageSource _Icon, _iconOvr;
        private object _ToolTip;
		/// <summary>
		/// Protected so that overrides of IsModified can combine the item's own flag with the state
		/// of its children.
		/// </summary>
		protected bool _isModified;
		private bool _isIconAlt;
		protected DocumentType _docType;

		#endregion

		#region Properties.


		/// <summary>
		/// An icon to be displayed in a project tree.
		/// </summary>
		public virtual ImageSource Icon
			{ get { return _Icon; }
				set { SetValue(PropertyNameIcon, ref _Icon, value); }
			}
			/// <summary>
			/// An icon overlay to be displayed in a project tree.
			/// </summary>
			public virtual ImageSource IconOverlay
			{ get { return _iconOvr; }
				set { SetValue(PropertyNameIconOverlay, ref _iconOvr, value); }
			}
		/// <summary>
		/// An alternative icon to be displayed in a project tree.
		/// </summary>
		public bool IsIconAlt
            { get { return _isIconAlt; }
                set 
                {
                    // A change of the alternate-icon flag is also announced as an Icon change,
                    // because subclasses such as folders pick the displayed image from this flag.
                    if (SetValue(PropertyNameIsIconAlt, ref _isIconAlt, value))
                        OnPropertyChanged(PropertyNameIcon);
                }
            }
            /// <summary>
            /// An internal name for an item. An item name should be unique with regard to
            /// an item type that is included in a folder.
            /// </summary>
            public virtual string Name
			{ 
				get { return _Name; }
                set 
                {
                    string oldName = _Name;
                    // The follow-up steps run only when SetValue reports an actual change, so
                    // assigning the current name does nothing further.
                    if (SetValue(PropertyNameName, ref _Name, value))
                    {
                        // Linked children are renamed before the item is reinserted in its
                        // parent's collection and before NameChanged fires, so listeners see the
                        // linked names already updated.
                        SetLinkedItemsName();
                        if (null != _parent) 
                            _parent.ChildItems.ReinsertItem(this);
						OnItemNameChanged(oldName);
                    }
                }
            }
            /// <summary>
            /// A name of an item to be displayed on a project tree.
            /// </summary>
            public virtual string DisplayName
			{ 
				get { return _DisplayName; }
                // DisplayName and Description changes mark the item modified. Name, Text, icon and
                // editor changes do not set IsModified here.
                set { if (SetValue(PropertyNameDisplayName, ref _DisplayName, value))
                        IsModified = true; }
			}
            
            /// <summary>
            /// A name of an item by which it can be found in a project.
            /// </summary>
            public string Text
            {
                get { return _Text; }
                set 
                {
                    // Setting Text is the validated rename path. An invalid or duplicate name is
                    // reported through ItemRenameFailed, and the rename is dropped only if a
                    // handler sets Cancel. With no handler attached, the name is applied anyway.
                    if (_Text != value)
                    {
                        NameValidateResult vr = ValidateItemName(value);
                        if (NameValidateResult.OK != vr && !OnItemRenameFailed(value, vr))
                            return;

                        SetValue(PropertyNameText, ref _Text, value);
                        // Name is derived from the new Text. Here the two strings are equal; the
                        // project root appends its file extension.
                        Name = EvaluateItemName();
                    }
                }
            }
            /// <summary>
			/// A description of an item to be displayed on a project tree.
			/// </summary>
			public string Description
			{ 
				get { return _Description; }
                set { if (SetValue(PropertyNameDescription, ref _Description, value))
                        IsModified = true; }
			}
            /// <summary>
            /// A DocumentType that describes an item type.
            /// </summary>
            public DocumentType DocumentType
            {
                get { return _docType; }
            }

            /// <summary>
            /// A path where an item is placed in a project tree.
            /// </summary>
            public virtual string Path
            { 
				get
				{
					// An item without a parent has an empty path. Otherwise the base Path is the
					// parent's Path, so a file reports the path of its folder.
					if (null == _parent)
						return string.Empty;

					return _parent.Path;
				}
			}
			/// <summary>
			/// A path where an item is placed in a project tree.
			/// </summary>
			public virtual string FullPath
			{ 
				// For example, Path "C:\Proj\Docs" and Name "a.xml" give "C:\Proj\Docs\a.xml".
				get { return System.IO.Path.Combine(Path, Name); }
			}

			/// <summary>
			/// A tab control to display when an item is selected in a project tree.
			/// </summary>
			public ITabDocument Editor
			{
				get { return _editorCtrl; }
				set { SetValue(PropertyNameEditor, ref _editorCtrl, value); }
			}
            /// <summary>
            /// A UI element that is shown as a tooltip to an item.
            /// </summary>
            public object ToolTip
            {
                get { return _ToolTip; }
                set { SetValue(PropertyNameToolTip, ref _ToolTip, value); }
            }
            /// <summary>
			/// A node parent item. Represents an upper value in a project tree hierarchy.
			/// </summary>
			public virtual ProjectItemBase ParentItem
			{
				get { return _parent; }
			}
			/// <summary>
			/// A node child items collecion.
			/// </summary>
			public ProjectItemCollection ChildItems
			{
				get { return _childItems; }
			}

            /// <summary>
            /// Gets a value that indicates whether this item or any of its child items are modified.
            /// </summary>
            public virtual bool IsModified 
            {
                get
                {
                    return _isModified;
                }
                set 
                { 
                    bool pendingUpdate = false;
                    // Only a change from false to true is passed to the parent. The walk up
                    // therefore stops at the first ancestor that is already marked.
                    if (_isModified != value && value)
                        pendingUpdate = true;

                    _isModified = value;

                    if (pendingUpdate && ParentItem != null)
                        ParentItem.IsModified = true;

                    // Clearing the flag walks down through every child, so clearing it on the root
                    // clears the whole tree. Setting it to true never touches the children.
                    if (!value)
                        foreach (var i in _childItems)
                            i.IsModified = value;
                }
            }

            /// <summary>
            /// Gets a value that indicates whether this item child items are modified.
            /// </summary>
            public bool IsChildModified
            {
                get
                {
                    // Only direct children are checked. A child's own IsModified override, such as
                    // a folder's, can still make the check reach deeper.
                    foreach (var i in ChildItems)
                        if (i.IsModified)
                            return true;

                    return false;
                }
            }

            /// <summary>
            /// Gets a project type instance.
            /// </summary>
            public ProjectType ProjectType
            {
                get { return _projectType; }
            }
            /// <summary>
            /// Gets a value that indicates if renaming item is allowed
            /// </summary>
            public virtual bool IsRenameAllowed
            {
                get { return true; }
            }
        #endregion

        #region Methods.

        //! Returns localizations defined for given item file
        public string[] GetLocalizations()
        {
            List<string> files = new List<string>();

            foreach (ProjectItemLinked i in ChildItems.OfType<ProjectItemLinked>())
            {
                if (i == null)
                    continue;

                if (i.DocumentType == null)
                    continue;

                // Only linked children whose document type UID equals LocalizationUid are
                // collected, and each one contributes its LinkName.
                if (i.DocumentType.Uid != DocumentType.LocalizationUid)
                    continue;

                files.Add(i.LinkName);
            }

            return files.ToArray();
        }

		//! Invokes when rename failed
		public static event ProjectItemRenameEventHandler ItemRenameFailed;

		//! Call to OnItemRenameFailed to invoke an event and fill properties
		private bool OnItemRenameFailed(string name, NameValidateResult result)
		{
			// Returns true to go on with the rename, and false only when a handler set Cancel. The
			// event is static, so a handler receives failures from every item, with the failing
			// item as sender.
			if (null != ItemRenameFailed)
			{
				lock (ItemRenameFailed)
				{
					var e = new ProjectItemRenameEventArgs(result, name);
					ItemRenameFailed(this, e);

					if (e.Cancel)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyValueChangedEventHandler NameChanged;

		private void OnItemNameChanged(string oldName)
		{
			if (null != NameChanged)
				NameChanged(this, new PropertyValueChangedEventArgs(PropertyNameName, oldName));
		}

        /// <summary>
        /// Evaluates an internal item name from a public item name.
        /// </summary>
        /// <returns></returns>
        protected virtual string EvaluateItemText()
        {
            // Used by Read to derive Text from the Name just loaded. The base returns the internal
            // name unchanged.
            return _Name;
        }

        /// <summary>
        /// Evaluates an public item name from an internal name.
        /// </summary>
        protected virtual string EvaluateItemName()
        {
            // Used after Text changes to derive the internal name. The base returns Text
            // unchanged.
            return Text;
        }

		/// <summary>
		/// Reads a children element of an XML node.
		/// </summary>
		/// <param name="xNode">An XML element to read a definition from.</param>
        /// <param name="xNM">An XML references manager.</param>
		protected virtual void ReadChildren(XmlNode xNode, XmlNamespaceManager xNM)
        {
            if (xNode == null)
                throw new ArgumentNullException("xNode");

            if (xNM == null)
                throw new ArgumentNullException("xNM");

            ProjectItemBase item = null;
            // Each child element becomes an item chosen by its local name, so the namespace prefix
            // does not matter. The item reads its own subtree before it is added, so it is
            // complete when it enters the collection.
            foreach (XmlNode node in xNode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "Folder":
                        item = new ProjectItemFolder(_projectType, this);
                            break;
                    case "File":
                        item = new ProjectItemFile(_projectType, null, this);
                            break;
                    case "LinkedFile":
                        item = new ProjectItemLinked(this);
							break;
                    // CustomFile names an item class in its Type attribute. The class must derive
                    // from ProjectItemBase and have a constructor taking a ProjectType and a
                    // parent item. Any failure, including the type check, becomes a
                    // ProjectException that carries the type name.
                    case "CustomFile":
                        string typeString = null;
                        try
                        {
                            typeString = XmlHelper.GetAttrValue(node, "Type");
                            Type customType = TypeHelper.GetType(typeString, null, false);
                            if (customType == null || !typeof(ProjectItemBase).IsAssignableFrom(customType))
                                throw new ArgumentException(string.Format(
                                    "Type '{0}' is not a project item type", typeString));
                            item = Activator.CreateInstance(customType,
                                _projectType, this) as ProjectItemBase;
                        }
						catch (Exception e)
                        {
                            throw new ProjectException(string.Format(
                                "Invalid format of custom item or type '{0}' not found", typeString), e);
                        }
                        break;
                    default:
                        continue;
                }
                item.Read(node, xNM);
                ChildItems.Add(item);
            }
        }

		/// <summary>
		/// Writes a node to XML document node instance.
		/// </summary>
		/// <param name="xParent">A parent XML node to write to.</param>
		protected void WriteChildren(XmlNode xParent)
        {
            foreach (ProjectItemBase item in ChildItems)
            {
                // A null element name lets each item's own Write choose its element, such as File,
                // Folder or CustomFile.
                item.Write(xParent, null);
            }
        }

        /// <summary>
        /// Validates object name before change commit.
        /// </summary>
        /// <param name="newItemName">Tested string.</param>
        /// <returns>True if the object name is valid, otherwise false.</returns>
        private NameValidateResult ValidateItemName(string newItemName)
        {
            // Character rules are checked first, using GetInvalidChars so subclasses can change
            // the allowed set. Uniqueness among siblings is checked second.
            if (!InvalidItemNames.Validate(newItemName, GetInvalidChars()))
                return NameValidateResult.Invalid;

            if (null != _parent)
            {
                foreach (ProjectItemBase childItem in _parent.ChildItems)
                {
                    // Only siblings of exactly the same runtime type clash, so a folder and a file
                    // may share a name. The comparison is case-sensitive, and the item itself is
                    // skipped.
                    if (GetType() == childItem.GetType())
                        if (!ReferenceEquals(this, childItem) && childItem.Name == newItemName)
                            return NameValidateResult.Exists;
                }
            }

            return NameValidateResult.OK;
        }

		//! Changes file name of the linked items (Ex: Foo.Loc_EN)
		private void SetLinkedItemsName()
        {
            // ToArray takes a snapshot, because renaming a linked child makes it reinsert itself
            // into this same collection during the loop. Each linked child gets this item's name
            // without its extension; for example, Name "Foo.xml" sets Text "Foo".
            foreach (var i in ChildItems.ToArray())
            {
                if (i is ProjectItemLinked)
                    i.Text = System.IO.Path.GetFileNameWithoutExtension(Name);
            }
        }
        #endregion

        #region Constructors.

        /// <summary>
		/// Initializes a new instance of the ProjectItemBase class.
		/// </summary>
		/// <param name="projectType">
		/// A definition of a project to to be associated to the item.
		/// </param>
        /// <param name="docType">
        /// An item type specification.
        /// </param>
        /// <param name="parent">
        /// A parent item of this item.
        /// </param>
        public ProjectItemBase(ProjectType projectType, DocumentType docType, 
			ProjectItemBase parent)
		{
            if (null == projectType)
                throw new ArgumentNullException("projectType");

			_projectType = projectType;
			_docType = docType;
			_parent = parent;

			// Items made by this constructor own an empty child collection bound to them. The
			// parameterless constructor leaves the collection and the project type unset.
			_childItems = new ProjectItemCollection(this, true);
		}


        /// <summary>
        /// Creates an instance of ProjectItemBase class.
        /// </summary>
        public ProjectItemBase()
        {
        }

        #endregion

		#region Project item editors.

		/// <summary>
		/// Gets file index linked to a physics file.
		/// Project item tree can host items linked to a physics items.
		/// </summary>
		/// <param name="linkName">A file name to search for.</param>
		/// <param name="ignoreCase">Determines if search is case-insensitive.</param>
		/// <returns>A file index linked to a physics file or null if not found.</returns>
		public ProjectItemLinked GetLinkFile(string linkName, 
			bool ignoreCase)
		{
			// Returns the first linked child whose LinkName matches, compared with string.Compare
			// and the given case rule. Other child kinds are skipped.
			foreach (var item in ChildItems) {
				if (item is ProjectItemLinked &&
					string.Compare(((ProjectItemLinked)item).LinkName, 
						linkName, ignoreCase) == 0) {
					return item as ProjectItemLinked;
				}
			}
			return null;
		}

		/// <summary>
		/// Determines if a project item has given link file.
		/// </summary>
		/// <param name="linkName">A file name to search for.</param>
		/// <param name="ignoreCase">Determines if search is case-insensitive.</param>
		/// <returns>True if linked file is found.</returns>
		public bool HasLinkFile(string linkName, bool ignoreCase)
		{
			foreach (var item in ChildItems) {
				var iText = item as ProjectItemLinked;
				if (iText != null &&
					string.Compare(iText.LinkName, linkName,
						ignoreCase) == 0) {
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Determines if project item has quiding editor. This project item is hosted
        /// by a ProjectTreeFile implementation (or its derived class).
        /// </summary>
        public bool HasVirtualParentEditor()
        {
            // Starts at the parent, not at this item, and skips ancestors whose document type is
            // virtual. The answer comes from the first non-virtual ancestor: true when it has an
            // editor assigned.
            for (ProjectItemBase item = ParentItem; item != null; item = item.ParentItem)
                if (!item.DocumentType.IsVirtual)
                    return item.Editor != null;

            return false;
        }
        /// <summary>
		/// Creates a new file index. Before adding project item to a project tree
		/// it makes sure that file name follows convention:
		/// "FileName"
		/// "FileName 1"
		/// "FileName 2"
		/// Which means that if item exists, a number is appended to its name.
		/// </summary>
		/// <param name="documentType">A document type of a new file node.</param>
		/// <param name="linkPart">A new localization name.</param>
		/// <returns>An instance of a new file index. It is never null.</returns>
		virtual public ProjectItemLinked NewLinkedFile(DocumentType documentType,
			string linkPart)
		{
			// The new linked item takes its name from this item's Name through FileParts. LinkName
			// is set first, before Name is assigned.
			var fp = new FileParts(Name);
			var item = new ProjectItemLinked(this, documentType);
			item.LinkName = linkPart;
			item.Name = fp.GetIndexedNameWithLink();

			ChildItems.Add(item);
			// The new child makes this item modified, and that mark also travels up to every
			// unmarked ancestor.
			IsModified = true;
			return item;
		}


		/// <summary>
		/// Reads a child element of an XML node.
		/// </summary>
		/// <param name="xNode">An XML element to read a definition from.</param>
		/// <param name="xNM">An XML references manager.</param>
		virtual public void Read(XmlNode xNode, XmlNamespaceManager xNM)
		{
			if (null == xNode)
				throw new ArgumentNullException("xNode");

            // Fields are set directly, bypassing the setters, so loading raises no change
            // notifications, runs no rename validation and sets no modified marks. Text is derived
            // after _Name because EvaluateItemText reads _Name.
            _Name = XUtil.GetAttr(xNode, PropertyNameName);
            _DisplayName = XUtil.GetAttr(xNode, PropertyNameDisplayName, string.Empty);
            _Text = EvaluateItemText();
            _Description = XUtil.GetAttr(xNode, PropertyNameDescription, string.Empty);

			ReadChildren(xNode, xNM);
		}

		/// <summary>
		/// Saves a project item into project definition XML node instance.
		/// </summary>
		/// <param name="xParent">An XML parent element of the item node.</param>
		/// <param name="nodeName">Node name used for an XML node.</param>
		/// <returns>An XML node element representing a project item.</returns>
		virtual public XmlNode Write(XmlNode xParent, string nodeName)
        {
            if (null == xParent)
                throw new ProjectFormatException("Project");

            // An item class outside this class's namespace is written as a CustomFile element with
            // its full type name in Type. ReadChildren resolves that name when the project is
            // loaded again.
            bool isCustom = GetType().Namespace != typeof(ProjectItemBase).Namespace;
            if (isCustom && string.IsNullOrEmpty(nodeName))
                nodeName = "CustomFile";

            // The element is created in the project type's XML namespace, and the item's own
            // attributes are written before its children.
            var xNode = XUtil.AddNode(xParent, nodeName, _projectType.XmlNamespace);
            if (isCustom)
				XUtil.SetAttr(xNode, "Type", GetType().FullName);
            XUtil.SetAttr(xNode, PropertyNameName, Name);
            XUtil.SetAttr(xNode, PropertyNameDisplayName, DisplayName);
            XUtil.SetAttr(xNode, PropertyNameDescription, Description);
            
            WriteChildren(xNode);
            return xNode;
        }
        
		/// <summary>
        /// Gets the char array of invalid chars. The default for Path.GetInvalidFileNameChars
        /// method. This method is to be overriden by derived classes.
        /// </summary>
        /// <returns></returns>
        public virtual char[] GetInvalidChars()
        {
            // By default, the characters rejected in a file name are rejected in an item name.
            return System.IO.Path.GetInvalidFileNameChars();
        }


		/// <summary>
		/// Gets the first file index element of a project item class type hierarchy.
		/// </summary>
		/// <returns>A tab control that represents the first file index element of a hierarchy.</returns>
		public ITabDocument GetVirtualEditor()
        {
            // Starts at this item itself, unlike HasVirtualParentEditor. It returns the editor of
            // the first item whose document type is not virtual, or null when the walk runs out of
            // ancestors.
            for (ProjectItemBase item = this; item != null; item = item.ParentItem)
                if (!item.DocumentType.IsVirtual)
                    return item.Editor;

            return null;
        }

        /// <summary>
		/// Returns a text representation of project item as file path.
		/// </summary>
		/// <returns>A text representation of project item.</returns>
		public override string ToString()
        {
			return base.ToString() + string.Format(": \"{0}\"", Name);
        }
		#endregion
	}
}
