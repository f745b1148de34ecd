using System;

namespace Calrerix.Forms.Silverlight.Render.FormsExplorer
{
    /// <summary>
    /// A folder of the Form Server's template tree.
    /// </summary>
    public class ExplorerFolder
    {
        public Guid Uid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsSystem { get; set; }
    }
}
