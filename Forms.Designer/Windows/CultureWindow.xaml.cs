/*
 * Culture picker dialog that loads the form server's cultures asynchronously into a
 * ListCollectionView sorted by display name. The caller can preselect a culture and remove
 * languages from it. Text boxes in the column headers feed SetFilters, which collects the
 * non-empty values keyed by each column's SortMemberPath. FilterCultures then tests each
 * CultureInfo against those values. The view, its filter and the exclusions share one lock, and a
 * reload keeps the filter of the earlier view.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;

using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;

using Calrerix.Forms.Render.FormServer;
using Calrerix.Forms.Silverlight.Controls;

namespace Calrerix.Studio.Windows
{
  /// <summary>
  /// Interaction logic for CultureWindow.xaml
  /// </summary>
  public partial class CultureWindow : Window
  {
    /// <summary>
    /// View bound to the grid; it stays null until FillCultures finishes, unless SetFilters creates
    /// an empty one first.
    /// </summary>
    ListCollectionView _itemsSource;
    object _itemsSourceLock = new object();

    /// <summary>
    /// Lower-cased filter text and the matching CultureInfo property, both keyed by column
    /// SortMemberPath such as "DisplayName" or "IetfLanguageTag".
    /// </summary>
    Dictionary<string, string> _filterValues;
    Dictionary<string, PropertyInfo> _filterProps;

    /// <summary>
    /// Languages to leave out, kept for the view FillCultures builds when they come before it.
    /// </summary>
    string[] _excludedLanguages;


    public CultureWindow(IStudioSandbox studioSandbox)
    {
      InitializeComponent();

      _filterProps = new Dictionary<string, PropertyInfo>();
      _filterValues = new Dictionary<string, string>();

      FillCultures(studioSandbox);
    }


    public CultureInfo SelectedCulture
    {
      get { return dgCultures.SelectedItem as CultureInfo; }
      set
      {
        // Selects by tag because the grid's SelectedValuePath is IetfLanguageTag.
        dgCultures.SelectedValue = value.IetfLanguageTag;
        dgCultures.ScrollIntoView (value);
      }
    }

    /// <summary>
    /// Removes the languages from the loaded view; FillCultures removes them again from the view it
    /// builds, so an early call (before the cultures have loaded) also counts.
    /// </summary>
    public void ExcludeCultures (string[] languages)
    {
      lock (_itemsSourceLock)
      {
        _excludedLanguages = languages;
        if (_itemsSource != null)
        {
          foreach (string cultureName in languages)
          {
            CultureInfo culture = CultureInfo.GetCultureInfo (cultureName);
            
            // Case-insensitive name match; with no selection the right side is null and nothing
            // changes. Excluding a selected "de-DE" moves the selection to its parent "de" before
            // the row goes away.
            if (String.Compare (culture.Name, SelectedCulture?.Name, true) == 0)
            {
              CultureInfo parent = culture.Parent;
              SelectedCulture = parent;
            }

            // Matches the list entry by CultureInfo equality, so a different instance with the
            // same name is still removed.
            _itemsSource.Remove (culture);
          }
        }
      }
    }

    async private void FillCultures(IStudioSandbox studioSandbox)
    {
      if (studioSandbox != null)
        studioSandbox.SetStatusInfo (EStatusItem.Main,
                                     Properties.Resources.MsgFormSrvWait,
                                     Icons.Wait,
                                     Properties.Resources.MsgGettingLanguages,
                                     false);

      List<CultureInfo> cultures = new List<CultureInfo>();
      // Drops the invariant culture from the choices, then sorts by DisplayName.
      cultures.AddRange (await FormServerServices.GetCulturesAsync());
      cultures.Remove (CultureInfo.InvariantCulture);
      cultures.Sort ((ci1, ci2) => ci1.DisplayName.CompareTo (ci2.DisplayName));

      lock (_itemsSourceLock)
      {
        // SetFilters may have built an empty view before loading finished, so its filter is copied
        // here and text typed early still applies.
        ListCollectionView oldValues = _itemsSource;

        dgCultures.ItemsSource = _itemsSource = new ListCollectionView (cultures);
        SelectedCulture = CultureInfo.CurrentCulture;
        if (_excludedLanguages != null)
          ExcludeCultures (_excludedLanguages);

        foreach(object o in _itemsSource)
        {
          CultureInfo culture = (CultureInfo) o;
        }
            
        if (oldValues != null)
          _itemsSource.Filter = oldValues.Filter;
      }

      if (studioSandbox != null)
        studioSandbox.ClearStatus (EStatusItem.Main);
    }

    ///<summary>
    ///Kontrola vstupnich dat
    ///</summary>
    private bool? ValidateData()
    {
      // A null result leaves DialogResult unchanged, so the dialog stays open after the errors are
      // shown.
      MultiValidator v = new MultiValidator();

      if (SelectedCulture == null)
        v.AddError (Properties.Resources.ErrNoCulture);

      if (v.HasErrors)
      {
        v.ShowErrors (this);
        return null;
      }
      else
      {
        return true;
      }
    }

    private void ClearFilter (DependencyObject reference)
    {
      // The sender is the "x" button or the filter box, and its parent is the header template's
      // inner Grid, where txtFilter is found by name.
      DependencyObject o = VisualTreeHelper.GetParent (reference);

      if (o != null)
      {
        TextBox tb = ((FrameworkElement) o).FindName ("txtFilter") as TextBox;
        if (tb != null)
        {
          tb.Clear();
          tb.Focus();

          SetFilters();
        }
      }
    }

    private void SetFilters()
    {
      // Values are rebuilt from every header box. _filterProps keeps stale keys, but only keys
      // present in _filterValues are consulted.
      _filterValues.Clear();

      foreach (var ch1 in VisualTreeWalker.GetChildren<DataGridColumnHeader> (dgCultures))
      {
        if (ch1.Column != null)
        {
          string path = ch1.Column.SortMemberPath;
          foreach (var tb in VisualTreeWalker.GetChildren<TextBox> (ch1))
          {
            if (!String.IsNullOrEmpty (tb.Text))
            {
              _filterProps[path] = typeof (CultureInfo).GetProperty (path);
              _filterValues[path] = tb.Text.ToLower();
            }
          }
        }
      }

      lock (_itemsSourceLock)
      {
        if (_itemsSource == null)
          _itemsSource = new ListCollectionView (new List<CultureInfo>());

        // Clearing and then reassigning the filter makes the view check every item against the new
        // values.
        _itemsSource.Filter = null;
        _itemsSource.Filter = FilterCultures;
      }
    }

    /// <summary>
    /// Predikat filtrovani polozek
    /// </summary>
    bool FilterCultures(object ci)
    {
      foreach (string path in _filterValues.Keys)
      {
        // Every active column must match as a case-insensitive prefix, and null property values
        // pass. Name "eng" with Code "en" keeps "English (United States)"/"en-US", but Code "fr"
        // drops it.
        object value = _filterProps[path].GetValue (ci, null);
        if (value != null)
        {
          if (!value.ToString().ToLower().StartsWith (_filterValues[path]))
            return false;
        }
      }

      return true;
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = ValidateData();
    }

    private void dgCultures_MouseDoubleClick (object sender, MouseButtonEventArgs e)
    {
      // Only a double-click inside a row, whose DataContext is a CultureInfo, accepts the dialog.
      if (((FrameworkElement) e.OriginalSource).DataContext is CultureInfo)
        DialogResult = true;
    }

    private void FilterButton_Click(object sender, RoutedEventArgs e)
    {
      ClearFilter ((DependencyObject) sender);
    }

    private void Filter_LostFocus(object sender, RoutedEventArgs e)
    {
      SetFilters();
    }

    private void Filter_PreviewKeyDown (object sender, KeyEventArgs e)
    {
      // Marking the key handled stops Return from pressing the default OK button and Escape from
      // closing the dialog through Cancel.
      if (e.Key == Key.Return)
      {
        SetFilters();
        e.Handled = true;
      }
      else if (e.Key == Key.Escape)
      {
        ClearFilter ((DependencyObject) sender);
        e.Handled = true;
      }
    }
  }
}
