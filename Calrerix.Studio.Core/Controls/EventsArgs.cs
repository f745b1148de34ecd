/*
 * Event argument types for tree drag and drop. DragStartEventArgs carries the data that starts a
 * drag, plus a Handled flag. ValidateDragEventArgs pairs the target and drop place with a snapshot
 * of a WPF DragEventArgs, so handlers can choose Effects. ValidateDropEventArgs carries the
 * proposed parent and nodes, and handlers can reject the drop.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using Calrerix.Studio.Core.Designers;

namespace Calrerix.Studio.Core.Controls
{
    public class DragStartEventArgs : EventArgs
    {
        public object DragData { get; set; }
        public bool Handled { get; set; }

        public DragStartEventArgs() : base() { }
        public DragStartEventArgs(object dragData)
            : base()
        {
            DragData = dragData;
        }
    }

    public class ValidateDragEventArgs : EventArgs
    {
        public object Target { get; private set; }
        public DragAdornerPlace Place { get; private set; }

        public DragDropEffects AllowedEffects { get; private set; }
        public IDataObject Data { get; private set; }
        public DragDropEffects Effects { get; set; }

        public bool Handled { get; set; }

        public DragDropKeyStates KeyStates { get; private set; }

        /// <summary>
        /// Values are copied from e once. Later setting Effects here changes only this object, not
        /// e, and a null e throws.
        /// </summary>
        public ValidateDragEventArgs(object target, DragAdornerPlace place, DragEventArgs e)
            : base()
        {
            Target = target;
            Place = place;

            AllowedEffects = e.AllowedEffects;
            Data = e.Data;
            Effects = e.Effects;
            KeyStates = e.KeyStates;
        }
    }

    public class ValidateDropEventArgs : EventArgs
    {
        public ISelectableTreeBranch ParentNode { get; private set; }
        public IEnumerable<ISelectableTreeNode> Nodes { get; private set; }
        public bool IsValid { get; set; }

        public ValidateDropEventArgs(ISelectableTreeBranch parentNode, IEnumerable<ISelectableTreeNode> nodes)
            : base()
        {
            ParentNode = parentNode;
            Nodes = nodes;

            // A drop starts out valid, and a handler must set IsValid to false to reject it.
            IsValid = true;
        }
    }
}
