/*
 * Describes one outline entry, which is an element, a named branch or a named panel, together with
 * its index. Each property is get-only and set once in a constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Controls.Design
{
    public class OutlineSourceInfo
    {
        public FrameworkElement Element { get; }
        public Panel Panel { get; }
        public string Name { get; }
        public int Index { get; }

        /// <summary>
        /// Element entry: Name and Panel stay null.
        /// </summary>
        public OutlineSourceInfo(FrameworkElement element, int index)
        {
            Name = null;

            Element = element;
            Panel = null;
            Index = index;
        }

        /// <summary>
        /// Named entry that has neither an element nor a panel.
        /// </summary>
        public OutlineSourceInfo(string name, int index) {
            Name = name;

            Element = null;
            Panel = null;
            Index = index;
        }

        /// <summary>
        /// Panel entry: Element stays null, so readers can tell the three kinds apart by which
        /// reference is set.
        /// </summary>
        public OutlineSourceInfo(Panel panel, string name, int index)
        {
            Name = name;

            Element = null;
            Panel = panel;
            Index = index;
        }
    }
}
