/*
 * Supplies the page proxy for div-panel form pages, reusing the canvas page proxy and changing
 * only the displayed type name.
 */
using Calrerix.Forms.Silverlight.Controls;

namespace Calrerix.XAML.Designer.Editors
{
    /// <summary>
    /// Specialized implementation for NDFormPage (NDDivPanel)
    /// </summary>
    internal class FormPageDivProxy : FormPageCanvasProxy
    {
        public override string TypeName => "DivPanel Page";

        public FormPageDivProxy(IFormDesigner designer)
            : base(designer)
        {
        }
    }
}
