/*
 * Loads a toolbox definition from an XML template and merges two templates into a new document.
 * LoadTemplate checks the root element and reads its version, then fills EditableProperties,
 * Groups and RegOnlyGroups in that order, using a namespace manager that binds the XPath prefix to
 * the toolbox namespace. Merge works on a clone of the target document. Source groups are matched
 * to target groups by GUID: unmatched groups are appended whole, and matched groups go through
 * MergeGroup, which adds new controls and replaces an existing one only when the source carries a
 * higher version. The internal XPath class holds the element paths and attribute names used
 * throughout, plus helpers that raise ToolboxDefFormatException when a required node or attribute
 * is missing.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Calrerix.Studio.Core.Toolbox
{
    /// <summary>
    /// Represents a toolbox definition in xml and provides load/save operations
    /// </summary>
    public class ToolboxDefinition
    {
        /// <summary>
        /// Version read by the most recent LoadTemplate call through GetTemplateVersion, which
        /// passes null as the default when reading the attribute.
        /// </summary>
        private decimal? _version;

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        public ToolboxDefinition()
        {
        }

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        public ToolboxDefinition(ToolboxGroup[] toolGroups)
        {
            Groups = toolGroups;
        }

        /// <summary>
        /// Gets or sets tool groups
        /// </summary>
        public ToolboxGroup[] Groups { get; set; }

        /// <summary>
        /// Gets editable properties collection
        /// </summary>
        public EditableProperty[] EditableProperties { get; private set; }

        /// <summary>
        /// Gets or set tool group for registered controls
        /// </summary>
        public ToolboxGroup[] RegOnlyGroups { get; set; }

        /// <summary>
        /// Laods toolbox definition from an xml template file
        /// </summary>
        /// <param name="xmlFileUri">template file</param>
        public void LoadTemplate(string xmlFileUri)
        {
            // Any exception, whether from reading the file or from parsing it, reaches the caller
            // as ToolboxDefFormatException wrapping the original, so callers need to catch only
            // that type.
            try
            {
                XmlDocument xdocTemplate = ResHelper.LoadXml(xmlFileUri);
                LoadTemplate(xdocTemplate);
            }
            catch (Exception ex)
            {
                throw new Exceptions.ToolboxDefFormatException(ex);
            }
        }

        /// <summary>
        /// Laods toolbox definition from an xml template file
        /// </summary>
        /// <param name="xdocTemplate">template to load from</param>
        public void LoadTemplate(XmlDocument xdocTemplate)
        {
            // Order matters here. GetTemplateVersion runs first and throws on a wrong root element
            // before any property is touched. Each of the three arrays is replaced as soon as it
            // is built, so a failure in a later step leaves the earlier arrays already holding new
            // data.
            try
            {
                // load template version
                _version = GetTemplateVersion(xdocTemplate);

                // parse xml content
                ToolboxGroup g;
                XmlNamespaceManager xnm = CreateXmlManager(xdocTemplate);
                XmlNodeList l = xdocTemplate.DocumentElement.SelectNodes(XPath.EditableProps, xnm);
                // Capacity matches the node count, but the final array can be shorter, because
                // entries for which EditableProperty.Load returns null are dropped rather than
                // stored.
                List<EditableProperty> listProps = new List<EditableProperty>(l.Count);

                // load properties
                foreach (XmlNode x in l)
                {
                    EditableProperty p = EditableProperty.Load(x);
                    if (p != null)
                        listProps.Add(p);
                }

                EditableProperties = listProps.ToArray();

                // then load groups
                l = xdocTemplate.DocumentElement.SelectNodes(XPath.GroupsGroup, xnm);
                List<ToolboxGroup> data = new List<ToolboxGroup>(l.Count);

                // Each Groups/Group element becomes a fresh ToolboxGroup that parses itself with
                // the same namespace manager, so document order is kept.
                foreach (XmlNode x in l)
                {
                    g = new ToolboxGroup();
                    g.LoadTemplate(x, xnm);
                    data.Add(g);
                }

                Groups = data.ToArray();

                // then load groups
                l = xdocTemplate.DocumentElement.SelectNodes(XPath.RegGroups, xnm);
                // Register-only groups sit under the same Groups element but have their own
                // element name, so they are collected into a separate list and never mix into
                // Groups.
                data = new List<ToolboxGroup>(l.Count);

                foreach (XmlNode x in l)
                {
                    g = new ToolboxGroup();
                    g.LoadTemplate(x, xnm);
                    data.Add(g);
                }

                RegOnlyGroups = data.ToArray();
            }
            catch (Exception ex)
            {
                throw new Exceptions.ToolboxDefFormatException(ex);
            }
        }

        /// <summary>
        /// Reads toolbox definition template version from an XmlDocument loaded with template
        /// </summary>
        /// <param name="xdocTemplate">XmlDocument with template loaded to read version from</param>
        /// <returns>Version attribute value of the template.</returns>
        public decimal? GetTemplateVersion(XmlDocument xdocTemplate)
        {
            if (xdocTemplate == null)
                throw new ArgumentNullException("xdocTemplate");

            // Only the local name is compared, so the root may carry any prefix; a document with a
            // different root element is rejected before its version is read.
            if (xdocTemplate.DocumentElement.LocalName != XPath.Root)
                // invalid template document provided
                throw new Exceptions.ToolboxDefFormatException();

            return XmlHelper.GetAttrValueDecimal(xdocTemplate.DocumentElement, XPath.Version, null);
        }

        /// <summary>
        /// Merges first toolbox definition with temporary one to support new features
        /// </summary>
        /// <param name="xdefMergeTo">Toolbox definition to merge to (current definitions)</param>
        /// <param name="xdefMergeFrom">Toolbox definition to merge from</param>
        /// <returns>New toolbox definition containing old controls and constrols updated from second one</returns>
        public static XmlDocument Merge(XmlDocument xdefMergeTo, XmlDocument xdefMergeFrom)
        {
            // create new document
            XmlDocument xdefMerged = xdefMergeTo.Clone() as XmlDocument;
            // The clone keeps both input documents unchanged. This manager is built on the clone's
            // name table, and it is also used for the queries made against xdefMergeFrom.
            XmlNamespaceManager xnm = CreateXmlManager(xdefMerged);

            // extract root
            XmlElement xGroupsTo = xdefMerged.DocumentElement.SelectSingleNode(XPath.Groups, xnm) as XmlElement;
            // When the source root has a Version attribute, its text is copied onto the merged
            // root, so the result reports the source version even if no group changes.
            XmlElement xElRoot = xdefMergeFrom.DocumentElement;

            // load
            if (xElRoot.HasAttribute(XPath.Version))
                // set new version
                xdefMerged.DocumentElement.SetAttribute(XPath.Version, XmlHelper.GetAttrValue(xElRoot, XPath.Version));

            string grGUID;
            // xGroupsTo is used without a null check, so the target document must contain a Groups
            // element. The list of existing groups is taken once, before any source group is
            // appended.
            XmlNodeList groups = xGroupsTo.SelectNodes(XPath.Group, xnm);  
            // Only Groups/Group elements of the source are merged. Source RegisterOnlyGroup
            // elements are not read, so the target's register-only groups stay exactly as they
            // are.
            foreach (XmlElement xGroupFrom in xdefMergeFrom.DocumentElement.SelectNodes(XPath.GroupsGroup, xnm))
            {
                grGUID = XmlHelper.GetAttrValue(xGroupFrom, XPath.Guid);
                // Groups are matched by the value of their GUID attribute.
                XmlElement xGroupTo = XmlHelper.FindByAttrValue(groups, XPath.Guid, grGUID, true);

                if (xGroupTo != null)
                {
                    PluginsManager.Log("Merging group: {0}", grGUID);
                    MergeGroup(xGroupTo, xGroupFrom, xnm);
                    PluginsManager.Log("-----");
                }
                else
                {
                    PluginsManager.Log("Adding group: {0}", grGUID);
                    // ImportNode with deep set to true copies the whole source group, controls
                    // included, into the merged document so that it can be appended there.
                    xGroupsTo.AppendChild(xdefMerged.ImportNode(xGroupFrom, true));
                }
            }

            return xdefMerged;
        }

        /// <summary>
        /// Merges the controls of one source group into its matching target group in place.
        /// Controls are keyed by the text of their Type child element. A new key is appended at the
        /// end of the group, while a known key keeps the target's element unless the source version
        /// is higher.
        /// </summary>
        private static void MergeGroup(XmlElement xGrpTo, XmlElement xGrpFrom, XmlNamespaceManager xNM)
        {
            XmlNodeList srcControls = xGrpFrom.SelectNodes(XPath.Control, xNM);
            XmlNodeList dstControls = xGrpTo.SelectNodes(XPath.Control, xNM);

            string type;
            foreach (XmlElement xCtrlSrc in srcControls)
            {
                type = XmlHelper.GetXPathValue(xCtrlSrc, XPath.Type, xNM);

                XmlElement xExisting = XmlHelper.FindByChildValue(dstControls, XPath.Type, type, xNM, false);
                if (xExisting != null) // exists already
                {
                    // check control version
                    Version newVer = TypeHelper.GetVersionFromQualified(type);
                    type = XmlHelper.GetXPathValue(xExisting, XPath.Type, xNM);

                    // replace only if we advance the control version (no Version counts as the lowest)
                    if ((TypeHelper.GetVersionFromQualified(type) ?? new Version()) < newVer)
                    {
                        PluginsManager.Log("Replacing control: \"{0}\"", type);
                        XmlElement xEl = (XmlElement)xGrpTo.OwnerDocument.ImportNode(xCtrlSrc, true);
                        // ReplaceChild puts the imported element at the old element's position, so
                        // the order of controls in the group is preserved.
                        xGrpTo.ReplaceChild(xEl, xExisting);
                    }
                }
                else
                {
                    PluginsManager.Log("Adding control: \"{0}\"", type);
                    XmlElement xEl = (XmlElement)xGrpTo.OwnerDocument.ImportNode(xCtrlSrc, true);
                    xGrpTo.AppendChild(xEl);
                }
            }
        }

        /// <summary>
        /// Binds the prefix used by every XPath constant to the toolbox namespace and shares the
        /// document's name table; without it, none of the prefixed queries could resolve.
        /// </summary>
        private static XmlNamespaceManager CreateXmlManager(XmlDocument xdoc)
        {
            XmlNamespaceManager xnm = new XmlNamespaceManager(xdoc.NameTable);
            xnm.AddNamespace(XPath.Prefix, XPath.ToolboxDefNS);

            return xnm;
        }
    }

    /// <summary>
    /// Element paths carry the pif prefix and must be evaluated with a manager from
    /// CreateXmlManager. Attribute names are unprefixed, because XML attributes without a prefix
    /// belong to no namespace.
    /// </summary>
    internal static class XPath
    {
        public const string ToolboxDefNS = "http://www.calrerix-consulting.com/Studio/Toolbox/1.00";
        public const string Prefix = "pif";
        public const string Root = "NDStudioToolboxDefinition";

        public const string EditableProps = "pif:EditableProperties/pif:Property";
        public const string Groups = "pif:Groups";

        public const string GroupsGroup = "pif:Groups/pif:Group";
        public const string Group = "pif:Group";

        public const string RegGroups = "pif:Groups/pif:RegisterOnlyGroup";
        public const string Control = "pif:Control";

        public const string Type = "pif:Type";
        public const string Icon = "pif:Icon";
        public const string DesignPanelType = "pif:DesignPanelType";
        public const string Desc = "pif:Description";

        public const string PropertiesProps = "pif:DefaultProperties/pif:Property";
        public const string PropertiesEl = "pif:DefaultProperties";
        public const string PropValue = "pif:Property.Value";

        public const string ConfObject = "pif:ConfiguredObject";
        public const string DataSource = "pif:DataSources/pif:DataSource";
        public const string CaptionProp = "pif:CaptionProperty";

        public const string Name = "Name";
        public const string Guid = "GUID";
        public const string Value = "Value";
        public const string IsLocalizable = "IsLocalizable";
        public const string AllowedFrameworks = "AllowedFrameworks";
        public const string TypeAttr = "Type";
        public const string ValueType = "ValueType";
        public const string ValueProp = "ValueProperty";
        public const string ValueXPath = "ValueXPath";
        public const string Version = "Version";

        #region Helper functions
        /// <summary>
        /// Returns the single node at nodeXPath for a required element, and throws
        /// ToolboxDefFormatException carrying the path when it is absent. GetNodeOrDefault below
        /// returns null instead.
        /// </summary>
        public static XmlNode GetNode(XmlNode xParent, string nodeXPath,
            XmlNamespaceManager xNM)
        {
            XmlNode xNode = xParent.SelectSingleNode(nodeXPath, xNM);
            if (xNode == null)
                throw new Exceptions.ToolboxDefFormatException(nodeXPath);

            return xNode;
        }

        public static XmlNode GetNodeOrDefault(XmlNode xParent, string nodeXPath,
            XmlNamespaceManager xNM)
        {
            XmlNode xNode = xParent.SelectSingleNode(nodeXPath, xNM);

            return xNode;
        }

        /// <summary>
        /// Reads a required attribute. A missing one throws with a message made of the node's
        /// qualified name, an @ sign and the attribute name.
        /// </summary>
        public static string GetAttr(XmlNode xNode, string attrName)
        {
            XmlAttribute a = xNode.Attributes[attrName];
            if (a == null)
                throw new Exceptions.ToolboxDefFormatException(
                    string.Format("{0}@{1}", xNode.Name, attrName));

            return a.Value;
        }

        /// <summary>
        /// Optional variant of GetAttr: it returns defaultValue, which may itself be null, when the
        /// attribute is absent.
        /// </summary>
        public static string GetAttr(XmlNode xNode, string attrName, string defaultValue)
        {
            XmlAttribute a = xNode.Attributes[attrName];
            if (a == null)
                return defaultValue;

            return a.Value;
        }
        #endregion

    }
}
