/*
 * The localizations of one form: culture code (e.g. "de-DE") -> its resource document, whose
 * XML is what gets published with the form template.
 */
using System.Collections.Generic;

namespace Calrerix.Studio.Core.Localization
{
    /// <summary>
    /// Localization documents of a form by culture code.
    /// </summary>
    public class LocalizationsCollection : Dictionary<string, ResxDocument>
    {
    }
}
