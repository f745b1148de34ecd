/*
 * Represents a project tree item bound to a document type, adding a document GUID, an optional
 * version number and a last label to the base item. Read lets the base read names and children
 * first. It then resolves the document type from DocGUID through the project type and takes that
 * type's icon. Write mirrors this, adding DocGUID, GUID, Version and VersionLabel attributes to
 * the element. Changes to the three extra properties mark the item and its ancestors modified.
 */
using System;
using System.Xml;
using Calrerix.Studio.Core.Exceptions;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// Represents a standard project item (non-index) which is linked to a physical file.
    /// </summary>
    /// <remarks>
    /// Defines a base class that can be used to implement the logical file on a project tree.
    /// Basic features of a project index file are defined:
    /// <em>ability to hold its type defined by a DocumentType class</em>
    /// <em>explorer can show their image</em>
    /// <em>property managment</em>
    /// <em>XML serialization</em>
    /// </remarks>
    public class ProjectItemFile : ProjectItemBase, IProjectTreeItem
    {
        #region Constants.

        /// <summary>
        /// ID of the Document in the document manager logic, default is 0 if
        /// it's not institutionalized
        /// </summary>
        private const string DocumentGuidPropertyName = "DocumentGuid";

        /// <summary>
        /// Current Version of the project item
        /// </summary>
        private const string VersionPropertyName = "Version";

        /// <summary>
        /// Last label name
        /// </summary>
        private const string LastLabelPropertyName = "LastLabel";

        #endregion
        #region Internal Data members.

        //! GUID of the document
        private Guid _guid;
        
        //! Version number
        private int? _version;

        //! Last label applied to the document
        private string _lastLabel;
        
        #endregion

        #region Public Properties

                /// <summary>
        /// ID of the Document in the document manager logic, default is 0 if
        /// it's not institutionalized
        /// </summary>
        public Guid DocumentGuid
        {
            get { return _guid; }
            set
            {
                // Only a real change, as reported by SetValue, marks the item modified.
                if (SetValue(DocumentGuidPropertyName, ref _guid, value))
                    IsModified = true;
            }
        }


        /// <summary>
        /// Current Version of the project item
        /// </summary>
        public int? Version
        {
            get { return _version; }
            set
            {
                if (SetValue(VersionPropertyName, ref _version, value))
                    IsModified = true;
            }
        }

        /// <summary>
        /// Last label applied to the document
        /// </summary>
        public string LastLabel
        {
            get { return _lastLabel; }
            set
            {
                if (SetValue(LastLabelPropertyName, ref _lastLabel, value))
                    IsModified = true;
            }
        }
        #endregion

        #region Constructors.

        /// <summary>
        /// Initializes a new instance of the ProjectItemFile class.
        /// </summary>
        /// <param name="projectType">
        /// A definition of a project to be associated to the item.
        /// </param>
        /// <param name="docType">
        /// An item type specification.
        /// </param>
        /// <param name="parent">
        /// A parent item of this item.
        /// </param>
		public ProjectItemFile(ProjectType projectType, DocumentType docType, ProjectItemBase parent)
			: base(projectType, docType, parent)
        {
            // Without a document type the icon stays unset. Items created by ReadChildren start
            // this way and get both type and icon in Read.
            if (null != docType)
                Icon = docType.Icon;
        }

        /// <summary>
		/// Initializes a new instance of the ProjectItemFile class.
		/// </summary>
		/// <param name="projectType">A definition of a project to to be associated to the index.</param>
		/// <param name="docType">An index type specification.</param>
		/// <param name="parent">A parent item of this index.</param>
        /// <param name="text">Text. (Read: A name of a document/file without type extension and GUID)</param>
        internal ProjectItemFile(ProjectType projectType, DocumentType docType,
			ProjectItemBase parent, string text)
			: this(projectType, docType, parent)
        {
            // Text is set and Name derived from it directly, bypassing the validating Text setter,
            // so no duplicate check, rename event or linked-item rename occurs.
            _Text = text;
            _Name = EvaluateItemName();
        }

        #endregion

        #region Serialization Methods.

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
            if (null == xNode)
                throw new ArgumentNullException("xNode");

            // The base reads the names and all children before the document type is resolved, so a
            // bad DocGUID is found only after the subtree has been read.
            base.Read(xNode, xNM);
            
            try
            {
                // locate appropriate item type
                Guid docGuid = new Guid(XUtil.GetAttr(xNode, "DocGUID"));
                // DocGUID must name a document type registered with the project type. A malformed
                // GUID and an unknown type both end as a ProjectFormatException, with the cause as
                // the inner exception.
                if (!_projectType.TryGetDocumentType(docGuid, out _docType))
                    throw new ProjectFormatException("unknown DocumentType");

                // retrieve the type
                Icon = _docType.Icon;
            }
            catch(Exception e)
            {
                throw new ProjectFormatException(string.Format("DocumentType({0}@{1})", 
					"File", "DocGUID"), e);
            }

            try //! Read the Document ID if there is
            {
                // A missing or malformed item GUID is ignored, and the field keeps its current
                // value, which for a new item is Guid.Empty.
                _guid = Guid.Parse(XUtil.GetAttr(xNode,"GUID"));
            }
            catch {}

            // The version is read from the attribute named Version. The label is read from
            // VersionLabel, the same attribute name that Write uses for it.
            _version = XUtil.GetAttrAsInt(xNode, VersionPropertyName);
            _lastLabel = XUtil.GetAttr(xNode, "VersionLabel", null);
        }

        /// <summary>
        /// Saves project item into project definition XML node instance.
        /// </summary>
        /// <param name="xParent">An XML parent element of the item node.</param>
        /// <param name="nodeName">Node name used for an XML node.</param>
        /// <returns>An XML node element representing a project item.</returns>
        public override XmlNode Write(XmlNode xParent, string nodeName)
        {
            // File is the default element name when the caller gives none. ReadChildren recognises
            // this name when loading.
            if (string.IsNullOrEmpty(nodeName))
                nodeName = "File";

            var xNode = base.Write(xParent, nodeName);
            XUtil.SetAttr(xNode, "DocGUID", _docType.Uid.ToString()); // DocumentType GUID
            XUtil.SetAttr(xNode, "GUID", _guid.ToString());           //! GUID of the item
			// Convert.ToString turns a null version into an empty string, so an item without a
			// version writes an empty Version attribute.
			XUtil.SetAttr(xNode, VersionPropertyName, Convert.ToString(_version));
			XUtil.SetAttr(xNode, "VersionLabel", Convert.ToString(_lastLabel));

            return xNode;
        }
        #endregion
    }
}
