using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Calrerix.Studio.Core.Designers
{
    public partial class DragThumb : Thumb
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DragThumb"/> class.
        /// </summary>
        public DragThumb()
        {
            this.InitializeComponent();
        }
    }
}
