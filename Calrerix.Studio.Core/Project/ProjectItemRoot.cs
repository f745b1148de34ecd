/*
 * Represents the project root: a folder with its own GUID, a version and a disk directory, whose
 * paths come from that directory instead of a parent. Its internal Name is a file name, formed
 * from Text plus the project type's file extension, and the two name hooks convert in both
 * directions. Loading starts at the Project element and can build its own namespace manager.
 * Saving needs an explicit element name and adds Version and GUID attributes.
 */
using System;
using System.IO;
using System.Xml;
using Calrerix.Studio.Core.Exceptions;

namespace Calrerix.Studio.Core.Project
{
	/// <summary>
	/// Encapsulates a basic definition of a project root virtual item
	/// that is visible as a root on a project tree.
	/// The ProjectItemRoot class extends the ProjectItemFolder class by having
	/// a project GUID to unique identify, having its own file name and
	/// overriding Path and FullPath properties for project root handling in a XML file.
	/// </summary>
	public class ProjectItemRoot : ProjectItemFolder, IProjectTreeItem
    {
        #region Data members.

        //! The project / solution GUID
        private Guid _Guid;

        //! Persistance. Is a file path part.
        private string _filePath;

        //! The user version of the project
        private Version _Version = new Version(0, 0, 0, 0);

        #endregion

        #region Methods

            /// <summary>
        /// Initializes a new instance of the ProjectItemRoot class.
        /// </summary>
        /// <param name="projectType">
        /// A definition of a project to to be associated to the item.
        /// </param>
        /// <param name="parent">
        /// A parent item of this item.
        /// </param>
        public ProjectItemRoot(ProjectType projectType, ProjectItemBase parent)
        :base(projectType, parent)
        {
            // SetVersion is virtual and called during construction, so a subclass override runs
            // before that subclass's own constructor body.
            SetVersion(); //!< Set the Version field to the current version
            // Each new root gets a fresh GUID. Read replaces it with the stored one.
            _Guid = Guid.NewGuid();

            //! Load icons from the resources
            Icon = projectType.Icon;
            // The closed and open states show the same image, the project type's icon.
            IconAlt = Icon;

            // The root has no document type, so walks that read DocumentType.IsVirtual expect to
            // stop before reaching it.
            _docType = null;
        }

        // To be overridden or used at will
        virtual protected void SetVersion()
        {
            _Version = new Version(1, 0, 0, 0);
        }

		/// <summary>
		/// A path where an index item is placed in a project tree.
		/// The path is evaluated by concatenating a path and a file name
		/// that are stored for user determination.
		/// </summary>
		public override string Path
        {
			// The directory holding the project file. It stays null until Read or SetPathName sets
			// it.
			get { return _filePath; }
        }
        /// <summary>
        /// A path where an index item is placed in a project tree on the disk.
        /// </summary>
		public override string FullPath
        {
			// For example, directory "C:\Proj" and Name "Demo.prj" give "C:\Proj\Demo.prj".
			get { return System.IO.Path.Combine(_filePath, _Name); }
        }

        /// <summary>
        /// Gets an internal item name from a public item name (Early versions of ProjectItemBase).
        /// </summary>
        /// <returns>An internal item name.</returns>
        protected override string EvaluateItemText()
        {
            // Strips the extension, so Name "Demo.prj" gives Text "Demo".
            return System.IO.Path.GetFileNameWithoutExtension(_Name);
        }

        /// <summary>
        /// Evaluates an public item name from an internal name.
        /// </summary>
        protected override string EvaluateItemName()
        {
            // Adds the project type's extension after a dot; for example, Text "Demo" with
            // extension "prj" gives "Demo.prj".
            return string.Format("{0}.{1}", _Text, _projectType.FileExtension);
        }

        /// <summary>
        /// Extends the folder node Read implementation in order to have some additional
        /// attributes for a project root node.
        /// </summary>
        /// <param name="xNode">An XML element to read a definition from.</param>
        /// <param name="xNM">An XML references manager.</param>
        /// <param name="folderPath">A folder where the project is located at.</param>
        public void Read(XmlNode xNode, XmlNamespaceManager xNM, string folderPath)
        {
            // The directory is stored before reading, so paths already resolve while children are
            // being read.
            _filePath = folderPath;
            Read(xNode, xNM);
        }

        /// <summary>
        /// Sets a file name for project root item as path and filename parts.
        /// </summary>
        /// <param name="pathName">A file path and file name.</param>
        public void SetPathName(string pathName)
        {
            _filePath = System.IO.Path.GetDirectoryName(pathName);
            // Assigning Name skips the validation that the Text setter runs, but still renames
            // linked children and raises NameChanged.
            Name = System.IO.Path.GetFileName(pathName);
        }

        /// <summary>
        /// Sets a file name for project root item as path and filename parts.
        /// </summary>
        /// <param name="path">A file path.</param>
        /// <param name="name">A file name.</param>
        public void SetPathName(string path, string name)
        {
            _filePath = path;
            Name = name;
        }

        /// <summary>
        /// Extends the folder node NewFolder implementation in order to return a folder node
        /// that shares the same project instance.
        /// </summary>
        /// <param name="name">A name of new subfolder.</param>
		/// <returns>An instance of a new sub-folder item.</returns>
		public override ProjectItemFolder NewFolder(string name)
        {
			return base.NewFolder(name);
        }

        #endregion
        #region ProjectItem serialization.

        /// <summary>
        /// Reads project item from an XML definition element.
        /// </summary>
        /// <param name="xNode">A project item XML definition element.</param>
        /// <param name="xNM">
        /// Namespace manager to use for item definition lookup.
        /// </param>
		/// <exception cref="ProjectFormatException">Exception that encapsulates issues when
        /// reading project for custom types.</exception>
        public override void Read(XmlNode xNode, XmlNamespaceManager xNM)
        {
			// The element's qualified name must be exactly Project, prefix included.
			if (xNode.Name != "Project")
				throw new ProjectFormatException("Project");

            if (xNM == null)
            {
                // When the caller gives no namespace manager, pif is bound to the project type's
                // namespace so that queries in subclasses and items can use it.
                xNM = new XmlNamespaceManager(xNode.OwnerDocument.NameTable);
                xNM.AddNamespace("pif", _projectType.XmlNamespace);
            }
            base.Read(xNode, xNM);
            // Version and GUID are read after the tree, and a missing or malformed value throws
            // from the Version or Guid constructor.
            _Version = new Version(XUtil.GetAttr(xNode, "Version"));
            _Guid = new Guid(XUtil.GetAttr(xNode, "GUID"));
        }

        /// <summary>
        /// Saves index into an XML document node instance.
        /// </summary>
        /// <param name="xParent">A parent XML node to write to.</param>
        /// <param name="nodeName">Node name used for an XML node.</param>
        public override XmlNode Write(XmlNode xParent, string nodeName)
        {
            if (null == xParent)
                throw new ArgumentNullException("xParent");

            // The root has no default element name, so the caller must name the element, such as
            // Project for a later Read.
            if (string.IsNullOrEmpty(nodeName))
                throw new ArgumentNullException("nodeName");

            XmlNode xNode = base.Write(xParent, nodeName);
            XUtil.SetAttr(xNode, "Version", _Version.ToString());
            XUtil.SetAttr(xNode, "GUID", _Guid.ToString());

            return xNode;
        }

        #endregion

    }
}
