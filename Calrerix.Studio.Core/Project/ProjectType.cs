/*
 * Describes a kind of studio project and the document types it holds, loaded from a project
 * definition XML (an embedded resource of the add-in, or a file). Document types known to every
 * project type (e.g. localization files) are registered once with AddKnownDocumentType; lookups
 * by GUID or file extension search the project type's own document types first, then the known
 * ones.
 *
 * Project definition format (namespace http://www.calrerix-consulting.com/Studio/ProjectDefinition/1.00,
 * prefix pif below):
 *   <pif:NDStudioProjectDefinition Name="..." GUID="..." XmlNamespace="namespace of the project files' items">
 *     <pif:File Extension="ext" Filter="Project files (*.ext)|*.ext" />
 *     <pif:Description>...</pif:Description>
 *     <pif:Icon Name="image key" Path="pack path of the image, may be empty" />
 *     <pif:DocumentTypes>
 *       <pif:DocumentType ...> (read by DocumentType.LoadTemplate) </pif:DocumentType>
 *     </pif:DocumentTypes>
 *   </pif:NDStudioProjectDefinition>
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Calrerix.Studio.Core.Exceptions;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// Encapsulates the information about a type of a studio project.
    /// </summary>
    public class ProjectType : TypeBase
    {
        #region Fields.

        private const string DefinitionNamespace = "http://www.calrerix-consulting.com/Studio/ProjectDefinition/1.00";
        private const string DefinitionRoot = "NDStudioProjectDefinition";

        /// <summary>
        /// Document types known to every project type.
        /// </summary>
        private static readonly Dictionary<Guid, DocumentType> _knownDocumentTypes = new Dictionary<Guid, DocumentType>();

        private readonly Dictionary<Guid, DocumentType> _documentTypes = new Dictionary<Guid, DocumentType>();

        #endregion

        #region Properties.

        /// <summary>
        /// Gets the document types of the project type by their GUID.
        /// </summary>
        public Dictionary<Guid, DocumentType> DocumentTypes
        {
            get { return _documentTypes; }
        }

        /// <summary>
        /// Gets the XML namespace of the items in a project file of this type.
        /// </summary>
        public string XmlNamespace { get; protected set; }

        /// <summary>
        /// Gets the class of the root item of a project of this type; it needs a constructor
        /// taking the project type and a parent item (null).
        /// </summary>
        public Type RootItemType { get; protected set; } = typeof(ProjectItemRoot);

        #endregion

        #region Methods.

        /// <summary>
        /// Registers a document type that every project type knows without listing it.
        /// </summary>
        public static void AddKnownDocumentType(DocumentType documentType)
        {
            _knownDocumentTypes[documentType.Uid] = documentType;
        }

        /// <summary>
        /// Finds a document type by its GUID.
        /// </summary>
        /// <returns>True when found.</returns>
        public bool TryGetDocumentType(Guid uid, out DocumentType documentType)
        {
            return _documentTypes.TryGetValue(uid, out documentType)
                || _knownDocumentTypes.TryGetValue(uid, out documentType);
        }

        /// <summary>
        /// Finds a document type by its file extension (without the dot), ignoring case.
        /// </summary>
        /// <returns>True when found.</returns>
        public bool TryGetDocumentType(string extension, out DocumentType documentType)
        {
            documentType = _documentTypes.Values.Concat(_knownDocumentTypes.Values)
                .FirstOrDefault(dt => string.Compare(dt.FileExtension, extension, true) == 0);
            return documentType != null;
        }

        /// <summary>
        /// Loads the project type and its document types from a project definition.
        /// </summary>
        /// <param name="uri">The resource URI (e.g. "Assembly;component/Project/X.ProjectDefinition.xml")
        /// or file path of the definition.</param>
        protected void LoadTemplate(string uri)
        {
            XmlDocument doc = ResHelper.LoadXml(uri);
            XmlElement xRoot = doc.DocumentElement;
            if (xRoot.LocalName != DefinitionRoot || xRoot.NamespaceURI != DefinitionNamespace)
                throw new ProjectDefFormatException(DefinitionRoot);

            var xNM = new XmlNamespaceManager(doc.NameTable);
            xNM.AddNamespace("pif", DefinitionNamespace);

            // The name is read first so the GUID error message below can include it.
            _Name = XUtil.GetAttr(xRoot, "Name");
            try
            {
                _Guid = new Guid(XUtil.GetAttr(xRoot, "GUID"));
            }
            catch
            {
                throw new ProjectDefValueException(string.Format(
                    "ProjectType ({0}) Guid!", _Name));
            }
            XmlNamespace = XUtil.GetAttr(xRoot, "XmlNamespace");

            XmlNode xNode = XUtil.GetNode(xRoot, "pif:File", xNM);
            _fileExtension = XUtil.GetAttr(xNode, "Extension");
            _fileFilter = XUtil.GetAttr(xNode, "Filter");

            xNode = XUtil.GetNode(xRoot, "pif:Description", xNM);
            _Description = xNode.InnerText.Trim();

            xNode = XUtil.GetNode(xRoot, "pif:Icon", xNM);
            string iconName = XUtil.GetAttr(xNode, "Name");
            string sourcePath = XUtil.GetAttr(xNode, "Path");
            if (!string.IsNullOrEmpty(sourcePath))
                _Icon = ImageCache.Load(sourcePath, iconName);

            _documentTypes.Clear();
            foreach (XmlNode xDocType in xRoot.SelectNodes("pif:DocumentTypes/pif:DocumentType", xNM))
            {
                var documentType = new DocumentType(this, xDocType);
                _documentTypes.Add(documentType.Uid, documentType);
            }
        }

        #endregion
    }
}
