using System;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class FormClosedEventArgs : EventArgs
    {
        /// <summary>
        /// The Result of the the form just closed. When null, Form was
        /// non-modal.
        /// </summary>
        public bool? DialogResult { get; private set; }
        /// <summary>
        /// The Parameter to return as a result of RenderProxy.ShowForm
        /// </summary>
        public object Parameter { get; set; }

        public FormClosedEventArgs(bool? dialogResult, object parameter = null)
        {
            this.DialogResult = dialogResult;
            this.Parameter = parameter;
        }
    }
}
