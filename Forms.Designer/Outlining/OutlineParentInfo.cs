using System;
using System.Windows.Controls;
using Calrerix.Controls.Design;

namespace Calrerix.Studio.Outlining
{
    /// <summary>
    /// Contains information about parent FEF control of control.
    /// </summary>
    public class OutlineParentInfo
    {
        #region Fields

        /// <summary>
        /// Gets panel if the parent is DOM panel.
        /// </summary>
        public Panel Panel { get; private set; }


        /// <summary>
        /// Gets container if the parent is DOM container.
        /// </summary>
        public IDesignControlsContainer Container { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the parent is container.
        /// </summary>
        public bool IsContainer
        {
            get
            {
                //We return the state
                return this.Container != null;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the parent is panel.
        /// </summary>
        public bool IsPanel
        {
            get
            {
                //We return the state
                return this.Panel != null;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Creates and initializes a new <see cref="OutlineParentInfo"/> instance for DOM panel parent.
        /// </summary>
        public OutlineParentInfo(Panel panel)
        {
            //Validate argument
            if (panel == null)
                throw new ArgumentNullException("panel");

            //Set field
            this.Panel = panel;
        }


        /// <summary>
        /// Creates and initializes a new <see cref="OutlineParentInfo"/> instance for DOM container parent.
        /// </summary>
        public OutlineParentInfo(IDesignControlsContainer container)
        {
            //Validate argument
            if (container == null)
                throw new ArgumentNullException("container");

            //Set field
            this.Container = container;
        }

        #endregion
    }
}
