/*
 * Represents a project item that stands for a link to another file. It shares its parent's Path,
 * can't be renamed, and carries a LinkName beside its name. Its Text is composed from the name,
 * the link name and the file extension, and Read recovers the name by stripping two extensions
 * from that Text. Changing LinkName asks the parent's child collection to re-sort the item.
 */
using System.IO;
using System.Xml;
using Calrerix.Studio.Core.Controls;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// Represents a project item as a link to some other file in the studio project
    /// </summary>
    public class ProjectItemLinked : ProjectItemFile
    {
        #region Private data
        private string _linkName;
        private const string LinkNamePropertyName = "LinkName";
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        /// <param name="parent">Parent project item</param>
        public ProjectItemLinked(ProjectItemBase parent)
            : base(parent.ProjectType, null, parent)
        {
            // Both constructors take the project type from parent, so parent must not be null, and
            // both mark the item with the link overlay icon.
            SetOverlayIcon();
        }

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        /// <param name="parent">Parent project item</param>
        /// <param name="docType">Document type of the linked project item</param>
        public ProjectItemLinked(ProjectItemBase parent, DocumentType docType)
            : base(parent.ProjectType, docType, parent)
        {
            SetOverlayIcon();
        }
        #endregion

        #region ProjectItemBase overrides
        /// <summary>
        /// Gets or set a name of the linked item
        /// </summary>
        public override string Name
        {
            get { return Text; }
            set
            {
                // Example: value Main, link name en and a FileExtension of xaml give the Text
                // Main.en.xaml; without a link name the Text becomes Main.xaml. Without a
                // DocumentType, Text is left alone and only the base name changes.
                if (DocumentType != null)
                {
                    if (_linkName != null)
                    {
                        // got link name
                        SetValue(PropertyNameText, ref _Text, 
                            string.Format("{0}.{1}.{2}", value, _linkName, DocumentType.FileExtension));
                    }
                    else
                    {
                        SetValue(PropertyNameText, ref _Text, 
                            string.Format("{0}.{1}", value, DocumentType.FileExtension));
                    }
                }

                base.Name = value;
            }
        }

        public override string Path
        {
            get { return ParentItem.Path; }
        }

        /// <summary>
        /// Gets whether item's name can be changed. False for linked items.
        /// </summary>
        /// <remarks>All other properties can be changed with 'IsEditable' set to 'true'</remarks>
        public override bool IsRenameAllowed
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or set a link name of the project item.
        /// </summary>
        /// <remarks>Linked items can have same names but each should have unique link name. 
        /// Link name is complementary to item names that allows to reference items</remarks>
        public string LinkName
        {
            get { return _linkName; }
            // The parent's collection is re-sorted only when SetValue reports a change, and
            // ReinsertItem does nothing unless that collection auto-sorts. ParentItem must be set.
            set
            {
                // time to resort items
                if (SetValue<string>(LinkNamePropertyName, ref _linkName, value))
                    ParentItem.ChildItems.ReinsertItem(this);
            }
        }

        public override void Read(XmlNode xNode, XmlNamespaceManager xNM)
        {
            base.Read(xNode, xNM);
            // Read assigns the fields directly, so neither the Name nor the LinkName setter runs:
            // Text is not rebuilt and no re-sort happens while loading.
            _Name = EvaluateItemName();

            _linkName = XUtil.GetAttr(xNode, LinkNamePropertyName);
        }

        public override XmlNode Write(XmlNode xParent, string nodeName)
        {
            if (string.IsNullOrEmpty(nodeName))
                // set default name
                nodeName = "LinkedFile";

            // write file node
            XmlNode xNode = base.Write(xParent, nodeName);
            XUtil.SetAttr(xNode, LinkNamePropertyName, _linkName);
            return xNode;
        }

        private void SetOverlayIcon()
        {
            IconOverlay = ImageCache.Load(GetType(), "Project/Tree/Images/ovrLink.png", "ovrLink");
        }

        protected override string EvaluateItemName()
        {
            // Strips the last two extensions, so Main.en.xaml gives Main. A Text with a single
            // extension just loses that one, because a name without an extension comes back
            // unchanged.
            return System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(Text));
        }
        #endregion

    }
}
