/*
 * Declares a control that reports its localizable properties as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace Calrerix.Controls.Design
{
    public interface ILocalizableControl
    {
        Dictionary<string, string> GetLocalizableProperties();
    }
}
