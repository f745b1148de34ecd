/*
 * The entries of a localization shown in an editor grid; it notifies its changes, and
 * SortByName reorders it in place (one Reset notification).
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Calrerix.Studio.Core.Localization
{
    /// <summary>
    /// An observable list of localized properties.
    /// </summary>
    public class LocalizedPropertyCollection : ObservableCollection<LocalizedProperty>
    {
        /// <summary>
        /// Sorts the entries by name.
        /// </summary>
        /// <param name="inverseSort">True for descending order.</param>
        public void SortByName(bool inverseSort)
        {
            CheckReentrancy();

            var sorted = inverseSort
                ? Items.OrderByDescending(p => p.Name, StringComparer.CurrentCulture).ToList()
                : Items.OrderBy(p => p.Name, StringComparer.CurrentCulture).ToList();

            for (int i = 0; i < sorted.Count; i++)
                Items[i] = sorted[i];

            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
