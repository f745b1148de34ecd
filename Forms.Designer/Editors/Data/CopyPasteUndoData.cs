using System;
using System.Windows;

using Calrerix.Studio.Core.Localization;

namespace Calrerix.Studio.Editors.Data {
    /// <summary>
    /// Copy-paste data structure for <see cref="LocalizationDesigner"/>
    /// </summary>
    class CopyPasteUndoData {
        /// <summary>
        /// Action performed
        /// </summary>
        public CopyPasteUndoAction Action { get; }

        /// <summary>
        /// Original property
        /// </summary>
        public LocalizedProperty OrigProp { get; }

        /// <summary>
        /// New property
        /// </summary>
        public LocalizedProperty NewProp { get; }

        public CopyPasteUndoData(CopyPasteUndoAction action, LocalizedProperty origProp, LocalizedProperty newProp) {
            Action = action;
            OrigProp = origProp;
            NewProp = newProp;
        }

        /// <summary>Gets the string representation of copied property</summary>
        public override string ToString() {
            return base.ToString() + " [" + OrigProp?.Name + "]=>[" + NewProp?.Name + "]";
        }
    }
}
