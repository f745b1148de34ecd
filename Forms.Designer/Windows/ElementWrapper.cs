using System.Windows;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.Studio.Windows
{
    /// <summary>
    /// A form control offered as a schema node source (SchemaNodeWindow, SchemaMassMapWindow): the control,
    /// the value mappings its toolbox item declares and the page it is on.
    /// </summary>
    public class ElementWrapper
    {
        public ElementWrapper(FrameworkElement element, SourceMappingBase[] sourceMappings, int pageIndex)
        {
            Element = element;
            SourceMappings = sourceMappings;
            PageIndex = pageIndex;
        }

        /// <summary>
        /// Gets the control.
        /// </summary>
        public FrameworkElement Element { get; }

        /// <summary>
        /// Gets the ways the control's value can be mapped.
        /// </summary>
        public SourceMappingBase[] SourceMappings { get; }

        /// <summary>
        /// Gets the number of the page the control is on.
        /// </summary>
        public int PageIndex { get; }

        /// <summary>
        /// Gets the control's name (schema nodes refer to their source control by it).
        /// </summary>
        public string ElementName
        {
            get { return Element.Name; }
        }

        /// <summary>
        /// Gets the text shown in lists and used to sort them: name, type and page.
        /// </summary>
        public string NameTypeAndPage
        {
            get { return string.Format("{0} ({1}, page {2})", Element.Name, Element.GetType().Name, PageIndex); }
        }
    }
}
