/*
 * A Canvas that holds one section of a RepeatSection and exposes that section's Owner along with
 * Page, PageIndex and FindElement members. Owner has an internal setter, so only code in this
 * assembly can assign it.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Calrerix.Studio.Core;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class RepeatSectionPanel : Canvas
    {
        public RepeatSection Owner { get; internal set; }

        internal NDFormPage Page
        {
            get { return null; }
        }

        public Int32 PageIndex
        {
            get { return -1; }
        }

        public RepeatSectionPanel()
            : base()
        {
        }

        public RepeatSectionPanel(RepeatSection owner)
            : this()
        {
        }

        public FrameworkElement FindElement(string name)
        {
            return null;
        }

        public T FindElement<T>(string name)
            where T : FrameworkElement
        {
            return null;
        }
    }
}
