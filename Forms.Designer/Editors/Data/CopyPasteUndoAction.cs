namespace Calrerix.Studio.Editors.Data
{
    /// <summary>
    /// What pasting did with one property (see <see cref="CopyPasteUndoData"/>).
    /// </summary>
    enum CopyPasteUndoAction
    {
        /// <summary>A custom string was added.</summary>
        Add,
        /// <summary>An existing property was replaced.</summary>
        Replace
    }
}
