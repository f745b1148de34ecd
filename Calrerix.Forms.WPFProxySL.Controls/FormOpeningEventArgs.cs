/*
 * Event data that pairs the opening child form with a Row, both fixed at construction.
 */
using System;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class FormOpeningEventArgs : EventArgs
    {
        public readonly IChildForm ChildForm;

        public readonly Row Row;

        public FormOpeningEventArgs(IChildForm childForm, Row row)
        {
            this.ChildForm = childForm;
            this.Row = row;
        }
    }
}
