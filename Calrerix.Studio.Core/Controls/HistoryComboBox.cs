/*
 * A ComboBox that keeps entered text as a most-recently-used list, with the newest entry at index
 * 0. It can export that list to XML and restore it. A selection moves the chosen entry to the
 * front and raises CurrentItemChanged. Optional per-entry custom strings live in a dictionary
 * keyed by entry text and travel with the XML as a Data attribute. A class-level command removes
 * the entry whose element raised it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace Calrerix.Studio.Core.Controls
{
  //----------------------------------------------------------------------------
  /// <summary>
  /// ComboBox with a feature of saving and restoring history of all entered text.
  /// </summary>
  //============================================================================
  public class HistoryComboBox : ComboBox
  {
    public static RoutedCommand DelItemCommand;

    static HistoryComboBox()
    {
      // Registering a class command binding makes the handler apply to every instance, so item
      // templates can raise DelItemCommand without wiring it per control.
      DelItemCommand = new RoutedCommand("DelItemCommand", typeof(HistoryComboBox));
      CommandManager.RegisterClassCommandBinding(
          typeof(HistoryComboBox), new CommandBinding(DelItemCommand, OnDelItemCommand));
    }

    private static void OnDelItemCommand(object sender, ExecutedRoutedEventArgs e)
    {
      if (sender is HistoryComboBox lbox && e.OriginalSource != null)
      {
        // The item to remove is taken from the DataContext of the element that raised the command,
        // typically a button inside the item template.
        var item = ((FrameworkElement)e.OriginalSource).DataContext;
        if (item != null)
        {
          if (lbox.SelectedItem == item)
          {
            lbox.Items.Remove(item);
            // Removing the selected item would clear the combo's text, so the removed item's
            // string is written back into Text.
            lbox.Text = item.ToString();
          }
          else
            lbox.Items.Remove(item);
        }
        // The drop-down stays open so that several entries can be deleted in a row.
        lbox.IsDropDownOpen = true;
        e.Handled = true;
      }
    }
    //------------------------------------------------------------------------
    /// <summary>
    /// Handles saving of each item while making Xml stamp for them.
    /// Optional, may be null.
    /// </summary>
    //========================================================================
    public delegate object GetHistoryItemCallback(object item);
    #region Properties and Constants
    //========================================================================
    public GetHistoryItemCallback OnBeforeGetHistoryItem;
    private const string XTAG_ITEM = "Item";
    private const string XTAG_DATA = "Data";

    /// <summary>
    /// Maps entry text to its custom data. Lookups use the text, so entries with equal text share
    /// one value.
    /// </summary>
    private Dictionary<string, string> _customData = new Dictionary<string, string>();

    //----------------------------------------------------------------------------
    /// <summary>
    /// Occurs after the item have been selected in the combobox.
    /// </summary>
    //============================================================================
    public event System.EventHandler CurrentItemChanged;
    #endregion

    //---- Ctor --------------------------------------------------------------
    public HistoryComboBox()
    {
      this.SelectionChanged += HistoryComboBox_SelectionChanged;
    }

    #region Public Methods: Getting/Setting history
    //========================================================================
    /// <summary>
    /// Returns a combo-box history as Xml document.
    /// </summary>
    //========================================================================
    public XmlDocument GetHistoryXml()
    {
      // The XML has a HistoryItems root named after the control, or "[noname]" when Name is null,
      // with one Item element per entry.
      XmlDocument doc = new XmlDocument();
      doc.AppendChild(doc.CreateElement("HistoryItems"));
      doc.DocumentElement.SetAttribute("Name", this.Name ?? "[noname]");
      foreach (var item in this.Items)
      {
        if (item != null)
        {
          // The optional callback can convert each item before saving. Items it maps to null are
          // skipped.
          var val = OnBeforeGetHistoryItem != null ? OnBeforeGetHistoryItem(item) : item;
          if (val != null)
          {
            var elem = doc.CreateElement(XTAG_ITEM);
            elem.InnerText = val.ToString();
            doc.DocumentElement.AppendChild(elem);
            string customData = null;
            _customData.TryGetValue(elem.InnerText, out customData);
            if (!string.IsNullOrEmpty(customData))
            {
              elem.SetAttribute(XTAG_DATA, customData);
            }
          }
        }
      }
      return doc;
    }

    //........................................................................
    /// <summary>
    /// Sets history to combo-box from Xml.
    /// </summary>
    //========================================================================
    public void SetHistoryXml(XmlDocument xdocHistory)
    {
      // Existing entries and custom data are cleared even when the document is null, so a null
      // document leaves the history empty.
      this.Items.Clear();
      _customData.Clear();
      if (xdocHistory != null)
      {
        foreach (XmlNode node in xdocHistory.DocumentElement.ChildNodes)
        {
          // Entries are restored in document order, so the order saved by GetHistoryXml keeps
          // index 0 as the newest entry.
          this.Items.Add(node.InnerText);
          if (XmlHelper.HasAttribute(node, XTAG_DATA))
          {
            string attrValue = XmlHelper.GetAttrValue(node, XTAG_DATA);
            if (!string.IsNullOrEmpty(attrValue) && node.InnerText != null)
              _customData[node.InnerText] = attrValue;
          }
        }
      }
    }


    //........................................................................
    /// <summary>
    /// Sets history to combo-box from Xml.
    /// </summary>
    //========================================================================
    public void SetHistoryXml(XmlDocument xdocHistory, string text)
    {
      SetHistoryXml(xdocHistory);
      this.Text = text;
    }

    //........................................................................
    /// <summary>
    /// Sets history to combo-box from Xml string.
    /// </summary>
    //========================================================================
    public void SetHistoryXml(string xmlHistory)
    {
      // A null or empty string leaves the current history untouched, unlike a null XmlDocument,
      // which clears it.
      if (!string.IsNullOrEmpty(xmlHistory))
      {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xmlHistory);
        SetHistoryXml(doc);
      }
    }


    //........................................................................
    /// <summary>
    /// Sets history to combo-box from Xml string.
    /// </summary>
    //========================================================================
    public void SetHistoryXml(string xmlHistory, string text)
    {
      SetHistoryXml(xmlHistory);
      this.Text = text;
    }

    #endregion
    
    public void SaveCurrentTextToHistory(string customData)
    {
      // New non-empty text is added at the front only when the combo is editable and that text is
      // not already in the list.
      if (this.IsEditable && !this.Items.Contains(this.Text) && !string.IsNullOrEmpty(this.Text))
        this.Items.Insert(0, this.Text);

      // Custom data is stored under the current text even when no new entry was inserted.
      if (this.Text != null)
        _customData[this.Text] = customData;
    }

    public string GetCurrentCustomData()
    {
      string customData = null;
      if (this.Text != null)
      {
        _customData.TryGetValue(this.Text, out customData);
      }
      return customData;
    }

    /// <summary>
    /// Moves a selected entry below the top to index 0, then raises CurrentItemChanged for any
    /// valid selection.
    /// </summary>
    private void HistoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.SelectedIndex > 0)
      {
        // The handler is detached while the list is reordered, because RemoveAt, Insert and
        // setting SelectedIndex each raise SelectionChanged again.
        this.SelectionChanged -= HistoryComboBox_SelectionChanged;

        var item = this.SelectedItem;
        this.Items.RemoveAt(this.SelectedIndex);
        this.Items.Insert(0, item);
        this.SelectedIndex = 0;

        this.SelectionChanged += HistoryComboBox_SelectionChanged;
      }

      if (this.SelectedIndex >= 0 && this.CurrentItemChanged != null)
        this.CurrentItemChanged(this, System.EventArgs.Empty);
    }
  
  }
}
