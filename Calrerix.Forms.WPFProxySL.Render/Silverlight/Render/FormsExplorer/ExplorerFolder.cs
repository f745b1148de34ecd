using System;

namespace Calrerix.Forms.Silverlight.Render.FormsExplorer
{
    /// <summary>
    /// A folder of the Form Server's template tree.
    /// </summary>
    public class ExplorerFolder
    {
        public Guid Uid { get; set; }
    }
}
