using System.Collections;
using System.Collections.Generic;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// The items of a data grid combo box column (strings or <see cref="TextValueItem"/>s), as the
    /// column and the collection editor hand them around.
    /// </summary>
    public class ObjectList : List<object>
    {
        public ObjectList()
        {
        }

        public ObjectList(IEnumerable items)
        {
            foreach (object item in items)
            {
                Add(item);
            }
        }
    }
}
