/*
 * Builds a document type description in one of two ways: from an XML definition node, or directly
 * from an editor class. The XML path (LoadTemplate) reads the name, GUID, flags and code framework
 * from attributes. It then reads the optional File element, the Description and Icon elements, the
 * optional ToolTip and Editor elements, and the Commands list. Toolbars are resolved against the
 * application's merged resource dictionaries, and command icons are loaded through the image
 * cache. The editor-class path checks that the class implements ITabDocument and takes the name
 * and description from its EditorAttribute. Both paths store the parent project type, which
 * LoadTemplate assigns only after every other step succeeded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Xml;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Project.Tree;
using Calrerix.Studio.Core.Properties;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// Encapsulates the information about a custom type of a document.
    /// </summary>
    public class DocumentType : TypeBase
    {
        #region Fields.

		/// <summary>
		/// A type to be treated as a localization file in the project, see ProjectItemLinked.
		/// </summary>
		public static Guid LocalizationUid 
			= new Guid((0xEA762A69), 0xBEB, 0x4BB5, 0x9D, 0xC5, 0xBB, 0x24, 0xC2, 0x4A, 0xE2, 0x73);

        /// <summary>
        /// An array of paths for toolbars to be displayed on a file editor.
        /// </summary>
        protected ToolBar[] _editorTools;

        /// <summary>
        /// A parent project type.
        /// </summary>
		protected ProjectType _projectType;

		/// <summary>
		/// Indicates if this type of document represents only a virtual file and not a physical file.
		/// </summary>
		protected bool _isVirtual;

		/// <summary>
		/// An UI element that represents a tooltip container.
		/// </summary>
		protected Object _ttTemplate;

		/// <summary>
		/// Custom commands supported by this document type.
		/// </summary>
		protected MenuItemDefinition[] _menus;

		/// <summary>
		/// Code Framework used in this Document.
		/// </summary>
		protected ECodeFramework _codeFramework;
		#endregion


		#region Properties.

		/// <summary>
		/// A type element that implements a file editor.
		/// </summary>
		public Type EditorType { get; set; }

		/// <summary>
		/// An array of paths for toolbars to be displayed on a file editor.
		/// </summary>
		public ToolBar[] Tools
        {
            get { return _editorTools; }
            set { _editorTools = value; }
        }

		/// <summary>
		/// A type element that implements a file index in a project tree.
		/// Null, if index is OS based file item (ProjectItemFile).
		/// </summary>
		public Type ProjectItemType { get; protected set; }

		/// <summary>
		/// Custom commands supported by this document type.
		/// </summary>
		public MenuItemDefinition[] CustomMenuItems
		{
			get { return _menus; }
		}

		/// <summary>
		/// Gets a value that indicates if there is at least one custom command.
		/// </summary>
		public bool HasCustomMenuItems
		{
			// True only when a Commands list was read and it held at least one Command. The
			// editor-class constructor never sets _menus, so it stays null there and this is
			// false.
			get { return _menus != null && _menus.Length > 0; }
		}

		/// <summary>
		/// Indicates if this type of document represents only a virtual file and not a physical file.
		/// </summary>
		public bool IsVirtual
		{
			get { return _isVirtual; }
		}

        /// <summary>
        /// Enables the localization on document editing.
        /// </summary>
        public bool SupportsLocalization { get; protected set; }

        /// <summary>
        /// Enables the properties on document editing.
        /// </summary>
        public bool SupportsProperties { get; protected set; }

		/// <summary>
		/// Doesn't display the Guid after the document name.
		/// </summary>
		public bool HasViewName { get; protected set; }

		/// <summary>
		/// Gets a value of a ToolTip template.
		/// </summary>
		public Object TooltipTemplate
		{
			get { return _ttTemplate; }
		}

		/// <summary>
		/// Gets a value of a ECodeFramework that is referencing the DesignAssemblies in the ProjectItemFile
		/// </summary>
		public ECodeFramework CodeFramework
		{
			get { return _codeFramework; }
		}
		#endregion


		#region Constructors.

		/// <summary>
		/// Initializes an instance of the DocumentType class.
		/// </summary>
		/// <param name="projecType">Document type includes project news (project type specific).</param>
		/// <param name="xDocType">An XML element to read a definition from.</param>
		public DocumentType(ProjectType projecType, XmlNode xDocType)
        {
            // All reading and validation happen in LoadTemplate, so any ProjectDefValueException,
            // ProjectDefFormatException or GeneralException it throws escapes the constructor.
            LoadTemplate(projecType, xDocType);
        }

		/// <summary>
		/// Initializes an instance of the DocumentType class.
		/// </summary>
		/// <param name="projecType">Document type includes project news (project type specific).</param>
		/// <param name="editorType">A type element that implements a file editor.</param>
		/// <param name="typeIcon">An icon to be displayed in a definition view.</param>
		/// <param name="projectItemType">The type which implements this Project Item, or null in case its a regular file</param>
		public DocumentType(ProjectType projecType, Type editorType, ImageSource typeIcon,
			Type projectItemType)
		{
            if (editorType == null)
                throw new ArgumentNullException("editorType");

            // Editors are used as tab documents, so only classes assignable to ITabDocument are
            // accepted. The check runs before any field is set.
            if (!typeof(ITabDocument).IsAssignableFrom(editorType))
                throw new ArgumentException("'editorType' class type must implement " +
					"ITabDocument interface!");

            // Tools, tooltip template and custom commands are never filled on this path, so they
            // stay null.
            _Icon = typeIcon;
            EditorType = editorType;
			_projectType = projecType;
			ProjectItemType = projectItemType;

            // Name and Description come only from an EditorAttribute on the editor class. Without
            // one they keep their default values.
            ExtractEditorAttributes(editorType);
        }

        #endregion

        #region Methods.
        
        /// <summary>
        /// Reloads an instance of the DocumentType class.
        /// </summary>
        /// <param name="projectType">Document type includes project news (project type specific).</param>
        /// <param name="xParent">An XML element to read a definition from.</param>
        public void LoadTemplate(ProjectType projectType, XmlNode xParent)
        {
            if (projectType == null)
                throw new ArgumentNullException("projectType");

			if (xParent == null)
                throw new ArgumentNullException("xNode");

            XmlNode xNode;
            // Every XPath query below uses the pif prefix, so the prefix is bound to the
            // definition namespace before the first query.
            var xNM = new XmlNamespaceManager(xParent.OwnerDocument.NameTable);
            xNM.AddNamespace("pif", "http://www.calrerix-consulting.com/Studio/ProjectDefinition/1.00");

			// The name is read first so the GUID error message below can include it.
			_Name = XUtil.GetAttr(xParent, "Name");
			try
			{
				// Any exception while reading or parsing the GUID attribute is replaced by a
				// ProjectDefValueException that names the document type.
				_Guid = new Guid(XUtil.GetAttr(xParent, "GUID"));
			}
			catch
			{
				throw new ProjectDefValueException(string.Format(
					"DocumentType ({0}) Guid!", _Name));
			}

			// Each of the four flags is false when its attribute is absent, because false is
			// passed as the default.
			SupportsLocalization = XUtil.GetAttrBoolOrDefault(
				xParent, "SupportsLocalization", false);
            SupportsProperties = XUtil.GetAttrBoolOrDefault(
                xParent, "SupportsProperties", false);
			HasViewName = XUtil.GetAttrBoolOrDefault(
				xParent, "HasViewName", false);
			_isVirtual = XUtil.GetAttrBoolOrDefault(
				xParent, "IsVirtual", false);

			string codeFramework = XmlHelper.GetAttrValue(xParent, "CodeFramework");
			// Enum.TryParse here is case-sensitive. It accepts an ECodeFramework member name or a
			// number and fails otherwise, and a failure aborts the load with the document type's
			// name in the message.
			if (!Enum.TryParse(codeFramework, out _codeFramework))
			{
				throw new ProjectDefValueException(string.Format(
					"Unknown CodeFramework in \"{0}\" DocumentType!", _Name));
			}

			// The File element is optional. Without it, the extension and filter keep whatever
			// values they already held.
			xNode = xParent.SelectSingleNode("pif:File", xNM);
			if (null != xNode)
			{
				_fileExtension = XUtil.GetAttr(xNode, "Extension");
				_fileFilter = XUtil.GetAttr(xNode, "Filter");
			}

			// Description is dereferenced right away, so a definition is expected to contain it.
			// Trim removes the whitespace and indentation around the XML text.
			xNode = XUtil.GetNode(xParent, "pif:Description", xNM);
            _Description = xNode.InnerText.Trim();

            xNode = XUtil.GetNode(xParent, "pif:Icon", xNM);
            string iconName = XUtil.GetAttr(xNode, "Name");
            string sourcePath = XUtil.GetAttr(xNode, "Path");
            // An Icon element with an empty Path leaves the current icon unchanged instead of
            // clearing it.
            if (!string.IsNullOrEmpty(sourcePath))
                _Icon = ImageCache.Load(sourcePath, iconName);
			// Any failure in the tooltip step, from a missing element to a XAML parse error, is
			// swallowed. _ttTemplate keeps its earlier value, and the type still loads.
			try
			{
				xNode = XUtil.GetNode(xParent, "pif:ToolTip", xNM);
				sourcePath = XUtil.GetAttr(xNode, "Path");
				if (!string.IsNullOrEmpty(sourcePath))
				{
					XmlDocument doc = ResHelper.LoadXml(sourcePath);
					// The loaded XML is turned back into markup text so XamlReader.Parse can build
					// the WPF object tree that is stored as the tooltip template.
					_ttTemplate = XamlReader.Parse(doc.OuterXml);
				}
			}
			catch {}

			// The Editor element is optional. Without it, EditorType and the toolbars keep their
			// earlier values.
			xNode = xParent.SelectSingleNode("pif:Editor", xNM);
			if (!ReferenceEquals(xNode, null))
			{
				XmlNode xnType = XUtil.GetNode(xNode, "pif:Type", xNM);
				try
				{
					// Any failure to resolve the trimmed type name is rethrown as
					// ProjectDefFormatException, with the original exception kept as the inner
					// exception.
					EditorType = TypeHelper.GetType(xnType.InnerText.Trim(), null, false);
				}
				catch (Exception e)
				{
					throw new ProjectDefFormatException(
						"unknown EditorType", e);
				}

				// Toolbars are resolved only after EditorType is set, because EditorType is passed
				// as the typeInAssembly argument. ExtractEditorTools rejects a null there.
				xnType = XUtil.GetNode(xNode, "pif:Tools", xNM);
				if (null != xnType)
					_editorTools = ExtractEditorTools(EditorType, xnType);
			}

			// Commands
			_menus = ExtractCommands(xParent, "pif:Commands", xNM);


			// The project type is stored last, so it is only replaced once the whole definition
			// has loaded without throwing.
			_projectType = projectType;
        }

		#endregion

		#region Private/Protected.

        /// <summary>
        /// Extracts document type attributes.
        /// </summary>
        /// <param name="editorType">A type element that implements a file editor.</param>
		private void ExtractEditorAttributes(Type editorType)
        {
            // Only the first EditorAttribute declared on the class itself is used. Inherited
            // attributes are not searched, because inherit is false.
            object[] attrs = editorType.GetCustomAttributes(typeof(EditorAttribute), false);
            if (attrs != null && attrs.Length > 0)
            {
                EditorAttribute ea = (EditorAttribute)attrs[0];
                _Name = ea.Name;
                _Description = ea.Description;
            }
        }

		/// <summary>
		/// Extracts document definition toolbars from a list of ToolBarTray resources.
		/// </summary>
		/// <param name="typeInAssembly">Any type element inside the EXE or DLL assembly.</param>
		/// <param name="xTools">Document view XML toolbar definition node.</param>
		/// <returns>An array of paths for toolbars to be displayed on a document view.</returns>
		private ToolBar[] ExtractEditorTools(Type typeInAssembly, XmlNode xTools)
		{
			if (typeInAssembly == null)
				throw new ArgumentNullException("typeInAssembly");

			if (xTools == null)
				throw new ArgumentNullException("xTools");

            ToolBar tbKey;
            // Toolbars are looked up only in the merged dictionaries of
            // Application.Current.Resources, not in its top-level entries. A toolbar must
            // therefore live in a merged dictionary.
            ResourceDictionary rd = Application.Current.Resources;
			// The Tools text is a pipe-separated list of resource keys; for example "A|B" gives
			// two lookups, in that order. Only the whole text is trimmed, so spaces around a pipe
			// become part of a key.
			string[] tbs = xTools.InnerText.Trim().Split('|');
			var tbList = new List<ToolBar>(tbs.Length);
            foreach (string tb in tbs)
            {
                tbKey = null;
                // The first merged dictionary whose entry for the key is a ToolBar wins. An entry
                // of another type counts as not found, and the search goes on.
                foreach (ResourceDictionary rdm in rd.MergedDictionaries)
                {
                    tbKey = rdm[tb] as ToolBar;
                    if (!ReferenceEquals(tbKey, null)) break;
                }
                // One key found in no dictionary aborts the whole load with a GeneralException
                // built from the ErrBadToolbar resource text.
                if (ReferenceEquals(tbKey, null))
                    throw new GeneralException(string.Format(Resources.ErrBadToolbar, tb));

                tbList.Add(tbKey);
            }

            // The array keeps the order of the keys in the Tools text.
            return tbList.ToArray();
		}

		/// <summary>
		/// Extracts custom document type commands.
		/// </summary>
		/// <param name="xRoot">An XML element.</param>
		/// <param name="xpath">A path to an XML node within document type definition file.</param>
		/// <param name="xNM">An XML references manager.</param>
		/// <returns>A document type custom command.</returns>
		private MenuItemDefinition[] ExtractCommands(XmlNode xRoot, string xpath, 
			XmlNamespaceManager xNM)
		{
			// The Commands element is dereferenced directly, so the definition is expected to
			// contain it. An empty Commands element gives an empty array, and HasCustomMenuItems
			// then reports false.
			XmlNodeList xCmds = xRoot.SelectSingleNode(xpath, xNM).SelectNodes("pif:Command", xNM);
			var xList = new List<MenuItemDefinition>();
			foreach (XmlElement cmd in xCmds)
			{
				// Attributes
				string cName = XmlHelper.GetAttrValue(cmd, "Name");
				string cParameter = XmlHelper.GetAttrValue(cmd, "Parameter");
				string cHeader = XmlHelper.GetAttrValue(cmd, "Header");
				EEditorTarget cTarget;
				// Target is parsed case-insensitively, so any casing of an EEditorTarget member
				// name is accepted. Name, Header and Target are required, while Parameter may be
				// empty.
				if (!Enum.TryParse(XmlHelper.GetAttrValue(cmd, "Target"),
					true, out cTarget) ||
					string.IsNullOrEmpty(cName) ||
					string.IsNullOrEmpty(cHeader))
				{
					throw new ProjectDefValueException(string.Format(
						"Command is missing Name, Header or Target!"));
				}

				// Child nodes
				ImageSource iconImage = null;
				XmlNode xNode = cmd.SelectSingleNode("pif:Icon", xNM);
				// A command's Icon element is optional. When present, it needs both Name and Path,
				// which is stricter than the document-level icon, where an empty Path is simply
				// skipped.
				if (!ReferenceEquals(xNode, null))
				{
					string iconName = XmlHelper.GetAttrValue(xNode, "Name");
					string sourcePath = XmlHelper.GetAttrValue(xNode, "Path");
					if (string.IsNullOrEmpty(iconName) || string.IsNullOrEmpty(sourcePath))
					{
						throw new ProjectDefValueException(string.Format(
							"Command.Icon is missing Name or Path!"));
					}

					iconImage = ImageCache.Load(sourcePath, iconName);
				}

				// The header text is passed first and the command name second. The icon is null
				// when the command has no Icon element.
				xList.Add(new MenuItemDefinition(cHeader, cName, 
					cParameter, cTarget, iconImage));
			}

			return xList.ToArray();
		}
        #endregion
    }
}
