using System;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Project;

namespace Calrerix.XAML.Designer.Project
{
    /// <summary>
    /// Reflects an object-model for the WPF XAML designer-related project item types.
    /// </summary> 
    public class XamlProjectType : ProjectType
    {
        internal static readonly Guid UidDocTypeWpf = new Guid("941330C0-37D6-4E70-A770-A24F03D14E7F");
        internal static readonly Guid UidDocTypeWpfMulti = new Guid("92BE6DB4-4475-4AA4-8C1B-55A90826B89B");
        internal static readonly Guid UidDocTypeWpfView = new Guid("D5916138-3477-4AEE-A0BC-D173A0DEE785");
        internal static readonly Guid UidDocTypeWpfDiv = new Guid("A2EBC022-69EE-4114-A9CE-26B450ED28FC");
        internal static readonly Guid UidDocTypeWpfSL = new Guid("283E26FE-A446-4b96-8964-C807864C90FC");
        private static XamlProjectType _default = new XamlProjectType();

        /// <summary>
        /// Gets a readonly instance of the default XAML project type for the project model.
        /// </summary>
        public static XamlProjectType Instance => _default;
        /// <summary>
        /// Gets a read-only document type instance for a single (legacy) WPF screen.
        /// </summary>
        public static readonly DocumentType DocTypeWpf = _default.DocumentTypes[UidDocTypeWpf];
        /// <summary>
        /// Gets a read-only document type instance for a single WPF view.
        /// </summary>
        public static readonly DocumentType DocTypeWpfView = _default.DocumentTypes[UidDocTypeWpfView];
        /// <summary>
        /// Gets a read-only document type instance for a single hierarchical WPF div.
        /// </summary>
        public static readonly DocumentType DocTypeWpfDiv = _default.DocumentTypes[UidDocTypeWpfDiv];

        /// <summary>
        /// Initializes a new instance of the <see cref="XamlProjectType"/> class
        /// and loads its predefined configuration from embedded resources.
        /// </summary>
        public XamlProjectType()
        {
            LoadTemplate("Calrerix.XAML.Designer;component/Project/XAML.ProjectDefinition.xml");
        }

        public static bool IsProjectItemView(ProjectItemFile item)
        {
            return item.DocumentType.Uid == DocTypeWpfView.Uid;
        }
    }
}
