// Stand-in for the AvalonDock docking library (not served): only the members this project calls.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Adospace.AvalonDock
{
    /// <summary>
    /// A tab control of <see cref="ManagedContent"/>s: each content (a child in XAML, or added to
    /// <see cref="Contents"/>) gets a tab with its icon and title.
    /// </summary>
    [ContentProperty(nameof(Contents))]
    public abstract class Pane : TabControl
    {
        protected Pane()
        {
            Contents = new ObservableCollection<ManagedContent>();
            Contents.CollectionChanged += (sender, e) => SyncTabs();
        }

        /// <summary>The contents shown, in tab order.</summary>
        public ObservableCollection<ManagedContent> Contents { get; }

        /// <summary>
        /// The docking manager this pane is laid out in, or null.
        /// </summary>
        public DockingManager GetManager()
        {
            DependencyObject element = this;
            while (element != null && !(element is DockingManager))
            {
                DependencyObject parent = LogicalTreeHelper.GetParent(element);
                if (parent == null && element is Visual)
                    parent = VisualTreeHelper.GetParent(element);
                element = parent;
            }
            return (DockingManager)element;
        }

        /// <summary>Brings the tab of a content of this pane to the front.</summary>
        internal void Select(ManagedContent content)
        {
            foreach (TabItem tab in Items)
            {
                if (tab.Content == content)
                    SelectedItem = tab;
            }
        }

        /// <summary>Lets a pane add to the tab it made for a content.</summary>
        protected virtual void PrepareTab(TabItem tab, ManagedContent content)
        {
        }

        /// <summary>
        /// Makes the tabs follow <see cref="Contents"/>: drops the tabs of removed contents, adds tabs for new ones.
        /// </summary>
        private void SyncTabs()
        {
            DockingManager manager = GetManager();
            foreach (TabItem tab in Items.Cast<TabItem>().ToList())
            {
                var content = (ManagedContent)tab.Content;
                if (Contents.Contains(content))
                    continue;
                Items.Remove(tab);
                tab.Content = null;
                content.ContainerPane = null;
                manager?.OnContentRemoved(content);
            }

            for (int i = 0; i < Contents.Count; i++)
            {
                ManagedContent content = Contents[i];
                if (content.ContainerPane == this)
                    continue;
                var tab = new TabItem { Header = CreateHeader(content), Content = content };
                PrepareTab(tab, content);
                content.ContainerPane = this;
                Items.Insert(i, tab);
            }
        }

        private static object CreateHeader(ManagedContent content)
        {
            var icon = new ContentPresenter { MaxWidth = 16, MaxHeight = 16, Margin = new Thickness(0, 0, 4, 0) };
            icon.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(ManagedContent.Icon)) { Source = content });
            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(ManagedContent.Title)) { Source = content });
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(icon);
            header.Children.Add(title);
            return header;
        }
    }
}
