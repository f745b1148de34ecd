using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace Calrerix.Forms.Silverlight.Render
{
    /// <summary>
    /// Code part of a form: its event handler bindings (NDEventHandler) and code fragments (NDCodeHolder),
    /// held as the element's content in the form XAML.
    /// </summary>
    [ContentProperty("Items")]
    public class NDCode : FrameworkElement, IEnumerable
    {
        private readonly List<object> _items = new List<object>();

        /// <summary>
        /// Event handlers and code holders, in XAML order.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<object> Items
        {
            get { return _items; }
        }

        public void Add(object item)
        {
            _items.Add(item);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>
    /// Binds an event of a form object to a handler method of a code holder.
    /// </summary>
    public class NDEventHandler
    {
        public string Name { get; set; }

        /// <summary>
        /// Name of the NDCodeHolder that holds the handler.
        /// </summary>
        public string CodeHolder { get; set; }

        public string TargetObject { get; set; }

        public string TargetObjectType { get; set; }

        public string EventName { get; set; }

        /// <summary>
        /// Name of the handler method.
        /// </summary>
        public string EventHandler { get; set; }
    }

    /// <summary>
    /// A named code fragment of the form; its code is the element's text in the form XAML
    /// (kept with xml:space="preserve").
    /// </summary>
    [ContentProperty("CodeData")]
    public class NDCodeHolder
    {
        public string Name { get; set; }

        public bool IsService { get; set; }

        /// <summary>
        /// The code as stored in the form.
        /// </summary>
        public string CodeData { get; set; }

        /// <summary>
        /// The code of the fragment.
        /// </summary>
        public string Code
        {
            get { return CodeData; }
        }
    }
}
