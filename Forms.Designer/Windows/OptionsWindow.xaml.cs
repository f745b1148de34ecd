/*
 * The studio's options dialog (Tools > Options). It lists the registered options (OptionsManager.GetOptions():
 * groups such as "Studio" and their pages) in a tree and shows the page selected there. Every page is loaded
 * (IStudioOptions.LoadOptions) when the window opens; OK saves every page into one validator and closes the
 * window only when no page reported an error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Options;

namespace Calrerix.Studio.Windows
{
  /// <summary>
  /// Interaction logic for OptionsWindow.xaml
  /// </summary>
  public partial class OptionsWindow : Window
  {
    /// <summary>
    /// The pages shown, in tree order.
    /// </summary>
    private readonly List<OptionsInfo> _pages = new List<OptionsInfo>();


    public OptionsWindow(OptionsInfoBase[] options)
    {
      InitializeComponent();

      foreach (OptionsInfoBase info in options)
        treeOptions.Items.Add(CreateNode(info));

      if (treeOptions.Items.Count > 0)
        ((TreeViewItem)treeOptions.Items[0]).IsSelected = true;
    }


    /// <summary>
    /// A tree node for an options entry (with the nodes of a group's pages); a page's control loads its options.
    /// </summary>
    private TreeViewItem CreateNode(OptionsInfoBase info)
    {
      var node = new TreeViewItem { Header = info.Title, Tag = info, IsExpanded = true };

      var group = info as OptionsInfoGroup;
      if (group != null && group.SubOptions != null)
      {
        foreach (OptionsInfo subOptions in group.SubOptions)
          node.Items.Add(CreateNode(subOptions));
      }

      var page = info as OptionsInfo;
      if (page != null && page.OptionsControl != null)
      {
        _pages.Add(page);
        (page.OptionsControl as IStudioOptions)?.LoadOptions();
      }

      return node;
    }

    /// <summary>
    /// The page of a node; a group shows its first page.
    /// </summary>
    private static OptionsInfo GetPage(OptionsInfoBase info)
    {
      var group = info as OptionsInfoGroup;
      if (group != null)
        return group.SubOptions != null && group.SubOptions.Length > 0 ? group.SubOptions[0] : null;

      return info as OptionsInfo;
    }


    private void treeOptions_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      var node = e.NewValue as TreeViewItem;
      OptionsInfo page = node == null ? null : GetPage((OptionsInfoBase)node.Tag);
      pageHost.Content = page?.OptionsControl;
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      var validator = new MultiValidator();
      foreach (OptionsInfo page in _pages)
        (page.OptionsControl as IStudioOptions)?.SaveOptions(validator);

      if (validator.HasErrors)
        validator.ShowErrors(this);
      else
        DialogResult = true;
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      // the page controls are kept by the OptionsManager and shown again by the next options window
      pageHost.Content = null;
    }
  }
}
