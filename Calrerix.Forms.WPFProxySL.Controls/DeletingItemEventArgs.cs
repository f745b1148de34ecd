/*
 * Cancelable event data for a pending deletion: it carries the item and starts with a Cancel value
 * that defaults to false.
 */
namespace Calrerix.Forms.Silverlight.Controls
{
    public class DeletingItemEventArgs : System.ComponentModel.CancelEventArgs
    {
        public readonly object Item;

        public DeletingItemEventArgs(object item, bool cancel = false)
            : base(cancel)
        {
            this.Item = item;
        }
    }
}
