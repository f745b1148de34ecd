// Stand-in for AvalonEdit: only the members this project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// A list box of <see cref="ICompletionData"/> entries (image and content, description as tool tip).
    /// Enter, Tab or a double click asks for the selected entry to be inserted.
    /// </summary>
    public class CompletionList : ContentControl
    {
        private readonly ObservableCollection<ICompletionData> _completionData = new ObservableCollection<ICompletionData>();

        internal CompletionList()
        {
            var item = new FrameworkElementFactory(typeof(StackPanel));
            item.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding("Image"));
            image.SetValue(WidthProperty, 16d);
            image.SetValue(HeightProperty, 16d);
            image.SetValue(MarginProperty, new Thickness(0, 0, 2, 0));
            item.AppendChild(image);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding("Content"));
            item.AppendChild(content);

            var itemStyle = new Style(typeof(ListBoxItem));
            itemStyle.Setters.Add(new Setter(ToolTipProperty, new Binding("Description")));

            ListBox = new ListBox()
            {
                ItemsSource = _completionData,
                ItemTemplate = new DataTemplate() { VisualTree = item },
                ItemContainerStyle = itemStyle
            };
            ListBox.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter || e.Key == Key.Tab)
                {
                    RequestInsertion(e);
                    e.Handled = true;
                }
            };
            ListBox.MouseDoubleClick += (s, e) => RequestInsertion(e);
            Content = ListBox;
        }

        public IList<ICompletionData> CompletionData
        {
            get { return _completionData; }
        }

        public ListBox ListBox { get; }

        /// <summary>Raised by <see cref="RequestInsertion"/>: the window inserts the selected entry.</summary>
        internal event EventHandler InsertionRequested;

        /// <summary>
        /// Selects the first entry whose text starts with <paramref name="text"/> (ignoring case).
        /// </summary>
        public void SelectItem(string text)
        {
            foreach (var data in _completionData)
            {
                if (StartsWith(data, text))
                {
                    ListBox.SelectedItem = data;
                    ListBox.ScrollIntoView(data);
                    return;
                }
            }
        }

        /// <summary>Shows only the entries whose text starts with <paramref name="text"/> and selects the first.</summary>
        internal void Narrow(string text)
        {
            ListBox.Items.Filter = item => StartsWith((ICompletionData)item, text);
            SelectItem(text);
        }

        private static bool StartsWith(ICompletionData data, string text)
        {
            return data.Text != null && data.Text.StartsWith(text, StringComparison.OrdinalIgnoreCase);
        }

        public void RequestInsertion(EventArgs e)
        {
            InsertionRequested?.Invoke(this, e);
        }
    }
}
