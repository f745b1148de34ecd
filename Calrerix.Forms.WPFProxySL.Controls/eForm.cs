using Calrerix.Forms.Silverlight.Render.Interfaces;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// The form itself as the target of event handlers ("[This form]" in the event handler dialog).
    /// Its events are the form-level events of the form runtime; the dialog lists them by reflection.
    /// </summary>
    public class eForm
    {
        private readonly string _description;

        public eForm(string description)
        {
            _description = description;
        }

        // declared for the event handler dialog (listed by reflection); the form runtime raises them
#pragma warning disable CS0067
        public event FormValidationEventHandler Validating;

        public event FormPageChangingEventHandler PageChanging;

        public event FormPageChangedEventHandler PageChanged;

        public event FormCultureEventHandler CultureChanged;

        public event FormDataEventHandler DataLoaded;

        public event FormDataTransformEventHandler DataTransform;

        public event SessionDataChangedEventHandler SessionDataChanged;
#pragma warning restore CS0067

        /// <summary>
        /// "eForm [This form]": the name and the description, as event handler targets are written.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", GetType().Name, _description);
        }
    }
}
