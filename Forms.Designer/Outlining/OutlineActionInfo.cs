using System;
using System.Collections.Generic;
using Calrerix.Controls.Design;
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Studio.Outlining
{
    /// <summary>
    /// Represents an action that should take place in outline engine.
    /// </summary>
    public class OutlineActionInfo
    {
        #region Properties

        /// <summary>
        /// Gets the outline action.
        /// </summary>
        public OutlineAction Action
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets optional addition info.
        /// </summary>
        public OutlineSourceInfo AddInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets parent control of the action.
        /// </summary>
        public FrameworkElement Parent
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets index of affected control among its parent's children.
        /// </summary>
        public int Index
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets move information. Only available for move action.
        /// </summary>
        public OutlineMoveInfo MoveInfo
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets new name of control. Only available for rename action.
        /// </summary>
        public string NewName
        {
            get;
            private set;
        }
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of <see cref="OutlineActionInfo"/> object.
        /// </summary>
        private OutlineActionInfo(OutlineAction action, OutlineSourceInfo addInfo = null, FrameworkElement parent = null, int index = -1, OutlineMoveInfo moveInfo = null, string newName = null)
        {
            //We assign values
            this.Action = action;
            this.AddInfo = addInfo;
            this.Parent = parent;
            this.Index = index;
            this.MoveInfo = moveInfo;
            this.NewName = newName;
        }


        /// <summary>
        /// Creates an 'add' action with passed information.
        /// </summary>
        public static OutlineActionInfo CreateAdd(FrameworkElement parent, OutlineSourceInfo addInfo)
        {
            //We create and return new object with passed values
            return new OutlineActionInfo(OutlineAction.Add, addInfo, parent);
        }


        /// <summary>
        /// Creates an 'remove' action with passed information.
        /// </summary>
        public static OutlineActionInfo CreateRemove(FrameworkElement parent, int index)
        {
            //We create and return new object with passed values
            return new OutlineActionInfo(OutlineAction.Remove, parent: parent, index: index);
        }


        /// <summary>
        /// Creates an 'move' action with passed information.
        /// </summary>
        public static OutlineActionInfo CreateMove(Panel oldParent, int oldIndex, Panel newParent, int newIndex)
        {
            //We create and return new object with passed values
            return new OutlineActionInfo(OutlineAction.Move, moveInfo: new OutlineMoveInfo(oldParent, oldIndex, newParent, newIndex));
        }


        /// <summary>
        /// Creates an 'rename' action with passed information.
        /// </summary>
        public static OutlineActionInfo CreateRename(int index, string newName)
        {
            //We create and return new object with passed values
            return new OutlineActionInfo(OutlineAction.Rename, index: index, newName: newName);
        }


        /// <summary>
        /// Creates an 'reset' action with passed information.
        /// </summary>
        public static OutlineActionInfo CreateReset()
        {
            //We create and return new object with passed values
            return new OutlineActionInfo(OutlineAction.Reset);
        }

        #endregion
    }

    /// <summary>
    /// Contains move information.
    /// </summary>
    public class OutlineMoveInfo
    {
        #region Fields

        /// <summary>
        /// Gets the ols move parent of the control.
        /// </summary>
        public Panel OldParent { get; private set; }

        /// <summary>
        /// Gets the old index of control among its old parents children.
        /// </summary>
        public int OldIndex { get; private set; }

        /// <summary>
        /// Gets new parent of the control.
        /// </summary>
        public Panel NewParent { get; private set; }

        /// <summary>
        /// Gets new index of the control among its new parent's children.
        /// </summary>
        public int NewIndex { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// Creates and initializes a new <see cref="OutlineMoveInfo"/> instance.
        /// </summary>
        public OutlineMoveInfo(Panel oldParent, int oldIndex, Panel newParent, int newIndex)
        {
            //We assign values
            this.OldParent = oldParent;
            this.NewParent = newParent;
            this.NewIndex = newIndex;
            this.OldIndex = oldIndex;
        }

        #endregion
    }
}
