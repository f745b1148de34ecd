/*
 * Models a folder node that has no document type and whose path is built from its ancestors. The
 * static constructor puts two folder images into the image cache once, and each instance fetches
 * them by key. IsIconAlt switches the displayed icon between the closed and the open image. The
 * folder's modified state also counts modified children. Its factory methods create subfolders,
 * files and custom items, add them as children and mark the folder modified.
 */
using System.Windows.Media;
using System;
using System.Xml;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// Represents a project virtual item. Folder is a project item on its own which is
    /// not associated to any document type (does not represent any physical file).
    /// </summary>
    /// <remarks>
    /// A project item which is not associated to any document type (does not represent any physical
    /// file). This type is not to be used in XML project file, therefore it does not require
    /// to inherit from XmlObject. It exist only as an internal project item.
    /// </remarks>
    public class ProjectItemFolder : ProjectItemBase, IProjectTreeItem
    {
        /// <summary>
        /// A folder icon to be displayed in a project tree.
        /// </summary>
        private ImageSource _iconAlt;

        /// <summary>
        /// Runs before the first folder is created, so the ImageCache.Get calls in the instance
        /// constructor find both keys already loaded.
        /// </summary>
        static ProjectItemFolder()
		{
            // load local folder images (resources won't work for images)
            ImageCache.Load("Calrerix.Studio.Core;component/Project/Tree/Images/prjFolder.png",
                "prjFolder");
            ImageCache.Load("Calrerix.Studio.Core;component/Project/Tree/Images/prjFolderOpen.png",
		        "prjFolderOpen");
		}

        /// <summary>
        /// Initializes a new instance of the ProjectItemFolder class.
        /// </summary>
        /// <param name="projectType">
        /// A definition of a project to to be associated to the item.
        /// </param>
        /// <param name="parent">
        /// A parent item of this item.
        /// </param>
        public ProjectItemFolder(ProjectType projectType, ProjectItemBase parent) 
			: base(projectType, null, parent)
        {
            // The closed image is kept as the alternate icon and the open image as the normal
            // icon. IsIconAlt set to true shows the closed image.
            _iconAlt = ImageCache.Get("prjFolder");
            Icon = ImageCache.Get("prjFolderOpen");
        }
        
        /// <summary>
        /// Initializes a new instance of the ProjectItemFolder class.
        /// </summary>
        /// <param name="projectType">
        /// A definition of a project to to be associated to the item.
        /// </param>
        /// <param name="parent">
        /// A parent item of this item.
        /// </param>
        /// <param name="text">
        /// Text. (A name of a document/file without type extension and GUID)
        /// </param>
        internal ProjectItemFolder(ProjectType projectType, ProjectItemBase parent, string text) 
			: this(projectType, parent)
        {
            // The name is derived from the given text without going through the validating Text
            // setter, so creation never raises a rename failure.
            _Text = text;
            _Name = EvaluateItemName();
        }


        #region Properties.
        /// <summary>
        /// A path where an item is placed in a project tree. This impl deducts a path from
        /// its position in the tree.
        /// </summary>
        public override string Path
        {
            // Combines the parent's path with the folder's own name; for example, "C:\Proj" and
            // "Docs" give "C:\Proj\Docs". A folder therefore relies on having a parent, and the
            // project root overrides this.
            get { return System.IO.Path.Combine(ParentItem.Path, Name); }
        }

        /// <summary>
        /// A path where an item is placed in a project tree on the disk instead --> Same as path.
        /// </summary>
        public override string FullPath
        {
            // The folder's own name is already part of Path, so adding it again would duplicate
            // it.
            get { return Path; }
        }

        /// <summary>
        /// Gets a value that indicates whether this item or any of its child items are modified.
        /// </summary>
        public override bool IsModified
        {
            set { base.IsModified = value; }
            // True when the folder's own flag or any direct child is modified. Child folders apply
            // the same rule, so one modified file anywhere below makes every enclosing folder
            // report modified.
            get { return _isModified || IsChildModified; }
        }
        /// <summary>
        /// An icon to be displayed in a project tree.
        /// </summary>
        public override ImageSource Icon
        {
            // The base Icon setter is still used for the open image, while the getter substitutes
            // the closed image whenever IsIconAlt is true.
            get { return IsIconAlt ? _iconAlt : base.Icon; }
            set { base.Icon = value; }
        }
        /// <summary>
        /// An alternative icon to be displayed in a project tree.
        /// </summary>
        protected virtual ImageSource IconAlt
        {
            get { return _iconAlt; }
            set { _iconAlt = value; }
        }
        #endregion

        #region Methods.

        /// <summary>
        /// Adds new sub-folder to current folder in a project tree.
        /// </summary>
        /// <param name="name">A name of new subfolder.</param>
        /// <returns>An instance of a new sub-folder item.</returns>
        /// <exception cref="ArgumentNullException">
        /// name is null or empty.
        /// </exception>
        public virtual ProjectItemFolder NewFolder(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            // The name is not checked for invalid characters or duplicates here, because the
            // internal constructor skips ValidateItemName.
            ProjectItemFolder newFolder = new ProjectItemFolder(_projectType, this, name);
            ChildItems.Add(newFolder);
			IsModified = true;

            return newFolder;
        }

        /// <summary>
        /// Gets child item by file name within current folder.
        /// </summary>
        /// <param name="itemName">A file name to find within folder.</param>
        /// <param name="ignoreCase">Determines if search is case-insensitive.</param>
        /// <returns>An item within folder scope or null, if not found.</returns>
        public ProjectItemBase FindItem(string itemName, bool ignoreCase)
        {
            // Matches children of any kind and returns the first match in collection order.
            foreach (var i in ChildItems)
                if (string.Compare(i.Name, itemName, ignoreCase) == 0)
                    return i;
            
            return null;

        }

        /// <summary>
        /// Gets child folder by file name within current folder.
        /// </summary>
        /// <param name="itemName">A file name to find within folder.</param>
        /// <param name="ignoreCase">Determines if search is case-insensitive.</param>
        /// <returns>An item within folder scope or null, if not found.</returns>
        public ProjectItemFolder FindFolder(string itemName, bool ignoreCase)
        {
            foreach (var i in ChildItems)
                if (i is ProjectItemFolder && string.Compare(i.Name, itemName, ignoreCase) == 0)
                        return i as ProjectItemFolder;

            return null;
        }
        
        /// <summary>
        /// Gets the index of a last folder within current folder.
        /// </summary>
        /// <returns>
		/// An index of a folder as child item of the current folder or -1 if not found.
        /// </returns>
        public int FindLastFolder()
        {
            // Scans from the end, so the result is the highest index that holds a folder, or -1
            // when there is none.
            for (int i = ChildItems.Count - 1; i >= 0; i--)
                if (ChildItems[i] is ProjectItemFolder)
                    return i;

            return -1;
        }
        
        /// <summary>
        /// Adds new sub-folder to current folder in a project tree.
        /// </summary>
        /// <returns>An instance of a new sub-folder item.</returns>
        private ProjectItemFolder NewFolder()
        {
            // Unlike the public overload, the new folder has no name set.
            ProjectItemFolder newFolder = new ProjectItemFolder(_projectType, this);
            ChildItems.Add(newFolder);
			IsModified = true;

            return newFolder;
        }

        /// <summary>
		/// Adds new custom document to a project tree within current folder.
		/// </summary>
		/// <param name="fileName">An index name to identify it within a folder.</param>
		/// <param name="documentType">A document type.</param>
		/// <returns>An instance of a new custom index element.</returns>
		virtual public ProjectItemFile NewFile(string fileName, DocumentType documentType)
        {
			// The name is taken as Text, and the internal name is derived from it without
			// validation.
			ProjectItemFile item = new ProjectItemFile(this._projectType, documentType, this,
				fileName);
            ChildItems.Add(item);
			IsModified = true;
            return item;
        }

		/// <summary>
		/// Adds new custom document to a project tree within current folder.
		/// </summary>
		/// <param name="itemName">An index name to identify it within a folder.</param>
		/// <param name="documentType">A document type.</param>
		/// <returns>An instance of a new custom index element.</returns>
		virtual public ProjectItemBase NewItem(string itemName, DocumentType documentType)
        {
			if (null == documentType)
                throw new ArgumentNullException("documentType");

			// Document types without a ProjectItemType become plain ProjectItemFile items.
			// Otherwise the custom class is created with a project type, a document type, this
			// folder and the name, so it needs a constructor of that shape.
			if (null == documentType.ProjectItemType)
				return NewFile(itemName, documentType);

			ProjectItemBase item = Activator.CreateInstance(documentType.ProjectItemType,
				this._projectType, documentType, this, itemName) as ProjectItemBase;
				ChildItems.Add(item);
			IsModified = true;
			return item;
        }

        #endregion

        #region Serialization Methods.
        public override XmlNode Write(XmlNode xParent, string nodeName)
        {
            // Folder is the default element name, which ReadChildren maps back to
            // ProjectItemFolder.
            if (string.IsNullOrEmpty(nodeName))
                nodeName = "Folder";

			return base.Write(xParent, nodeName);
        }
        #endregion
    }
}
