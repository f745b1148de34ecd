/*
 * Pairs a designer control with the name shown for it in an outline, and declares the contract for
 * documents that list such entries under a parent and move focus to a control.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Calrerix.Studio.Core.Designers
{
    public class OutlineInfo
    {
        public object Control { get; set; }
        public string Name { get; set; }

        public OutlineInfo() { }

        public OutlineInfo(object control, string nameOverride = null)
        {
            FrameworkElement frameworkElement = control as FrameworkElement;
            // A null control without nameOverride fails here with ArgumentException, while with
            // nameOverride it passes and fails the null check below.
            if (frameworkElement == null && nameOverride == null)
                throw new ArgumentException("Either 'control' must be FrameworkElement or 'nameOverride' must be supplied!");

            Control = control ?? throw new ArgumentNullException("element");
            Name = nameOverride ?? frameworkElement?.Name;
        }
    }

    public interface IOutlineDocument
    {
        IEnumerable<OutlineInfo> GetControlsOutline(object parent);
        void FocusControl(object focus);
    }
}
