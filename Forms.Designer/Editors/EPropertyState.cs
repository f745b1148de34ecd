namespace Calrerix.Studio.Editors
{
    /// <summary>
    /// State of a localized property against the parent form's localizable properties (see <see cref="StatedLocalizedProperty"/>).
    /// </summary>
    public enum EPropertyState
    {
        /// <summary>In sync with the form.</summary>
        None,
        /// <summary>The form has a property the resources did not have yet.</summary>
        New,
        /// <summary>The form's original value has changed.</summary>
        Changed,
        /// <summary>The form no longer has the property.</summary>
        Deleted
    }
}
