/*
 * A dictionary from localized properties to strings that adds no behavior; its three constructors
 * pass empty, capacity or copy arguments to the base.
 */
using System.Collections.Generic;

using Calrerix.Studio.Core.Localization;

namespace Calrerix.Studio.Editors.Data {
    /// <summary>Manages undo action of property copy</summary>
    class UndoPropsDictionary : Dictionary<LocalizedProperty, string> {
        public UndoPropsDictionary() { }
        public UndoPropsDictionary(int capacity) : base(capacity) { }
        public UndoPropsDictionary(IDictionary<LocalizedProperty, string> dictionary) : base(dictionary) { }
    }
}
