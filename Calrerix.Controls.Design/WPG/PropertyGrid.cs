/*
 * Shows the properties of one object, or those shared by several, and writes edits made in the
 * templated editors back to them. Changing Instance or Instances keeps the two in step and calls
 * BuildProperties. It reads properties with TypeDescriptor, filters them through IsEditable,
 * combines shared ones into MultiProperty, sorts them, and publishes them flat or grouped as
 * Properties. _shown holds the Property objects currently displayed: BuildProperties subscribes
 * their Edited events (re-raised as PropertyEdited), Refresh re-reads them, and GetRowProperty
 * accepts only them. Class-level routed-event handlers recognise the default editors' elements by
 * name, write their edits to the row's Property, and track SelectedProp from focus and mouse
 * clicks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Calrerix.Controls.Design;
using WPG.Data;

namespace WPG
{
    /// <summary>
    /// Shows and edits the properties of one object (Instance) or the properties several objects
    /// share (Instances, as MultiProperty), read with TypeDescriptor: grouped by CategoryAttribute
    /// when Categorized, else one list; sorted by name. Every write made through the grid is
    /// reported by PropertyEdited.
    /// Value editors are DataTemplates whose DataContext is the Property, found by
    /// EditorTemplateSelector (application resources first, then this assembly's theme).
    /// </summary>
    [TemplatePart(Name = "PART_InstanceName", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_InstanceType", Type = typeof(TextBlock))]
    public class PropertyGrid : Control
    {
        /// <summary>
        /// Setting this clears Instances and rebuilds the list.
        /// </summary>
        public static readonly DependencyProperty InstanceProperty = DependencyProperty.Register("Instance", typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, OnInstanceChanged));

        /// <summary>
        /// A one-element array is shown as that element through Instance; two or more are shown as
        /// the properties they share.
        /// </summary>
        public static readonly DependencyProperty InstancesProperty = DependencyProperty.Register("Instances", typeof(object[]), typeof(PropertyGrid),
            new PropertyMetadata(null, OnInstancesChanged));

        /// <summary>
        /// Changing this, FilterProperties or TargetFramework rebuilds the list, because grouping
        /// and IsEditable depend on them.
        /// </summary>
        public static readonly DependencyProperty CategorizedProperty = DependencyProperty.Register("Categorized", typeof(bool), typeof(PropertyGrid),
            new PropertyMetadata(true, OnListOptionChanged));

        public static readonly DependencyProperty FilterPropertiesProperty = DependencyProperty.Register("FilterProperties", typeof(bool), typeof(PropertyGrid),
            new PropertyMetadata(false, OnListOptionChanged));

        public static readonly DependencyProperty TargetFrameworkProperty = DependencyProperty.Register("TargetFramework", typeof(ECodeFramework?), typeof(PropertyGrid),
            new PropertyMetadata(null, OnListOptionChanged));

        /// <summary>
        /// Also changed by dragging the name splitter, clamped in OnSplitterDragDelta.
        /// </summary>
        public static readonly DependencyProperty NameWidthProperty = DependencyProperty.Register("NameWidth", typeof(double), typeof(PropertyGrid),
            new PropertyMetadata(120d));

        public static readonly DependencyProperty ShowPreviewProperty = DependencyProperty.Register("ShowPreview", typeof(bool), typeof(PropertyGrid),
            new PropertyMetadata(true));

        /// <summary>
        /// Read-only to callers; only BuildProperties replaces it.
        /// </summary>
        private static readonly DependencyPropertyKey PropertiesPropertyKey = DependencyProperty.RegisterReadOnly("Properties", typeof(IEnumerable), typeof(PropertyGrid),
            new PropertyMetadata(null));

        public static readonly DependencyProperty PropertiesProperty = PropertiesPropertyKey.DependencyProperty;

        /// <summary>
        /// Set by focus, mouse down and FocusProp; BuildProperties resets it to null.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedPropPropertyKey = DependencyProperty.RegisterReadOnly("SelectedProp", typeof(Property), typeof(PropertyGrid),
            new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedPropProperty = SelectedPropPropertyKey.DependencyProperty;

        // names of the default editors' elements (Themes/Generic.xaml) whose edits the grid writes back
        internal const string ValueTextName = "PART_ValueText";
        /// <summary>
        /// These names are compared against the OriginalSource of bubbling events to tell the
        /// default editors apart from any other control in a row.
        /// </summary>
        internal const string ValueCheckName = "PART_ValueCheck";
        internal const string ValueEnumName = "PART_ValueEnum";
        private const string EditorName = "PART_Editor";
        private const string NameSplitterName = "PART_NameSplitter";

        /// <summary>
        /// The displayed properties, flat and sorted by name; each has OnPropertyEdited attached
        /// until the next rebuild.
        /// </summary>
        private readonly List<Property> _shown = new List<Property>();
        private TextBlock _instanceName;
        private TextBlock _instanceType;
        /// <summary>
        /// True while one of the Instance/Instances callbacks sets the other, so the second
        /// callback returns early instead of recursing and building twice.
        /// </summary>
        private bool _switchingInstance;

        static PropertyGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(typeof(PropertyGrid)));
        }

        public PropertyGrid()
        {
            // Bindings see an empty collection before any object is set.
            SetValue(PropertiesPropertyKey, new object[0]);
            // The focus and mouse-down handlers pass handledEventsToo, so they still run when an
            // inner control has already handled the event.
            AddHandler(Keyboard.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnEditorGotFocus), true);
            AddHandler(Keyboard.LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnEditorLostFocus), true);
            AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(OnEditorKeyDown));
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnEditorClick));
            AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnEditorSelectionChanged));
            AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnSplitterDragDelta));
            AddHandler(Mouse.PreviewMouseDownEvent, new MouseButtonEventHandler(OnRowMouseDown), true);
        }

        /// <summary>
        /// The studio's answer to "is this property of this object editable for this framework":
        /// used when FilterProperties is on (001 cannot see the studio's toolbox definitions).
        /// Not set: every property is shown.
        /// </summary>
        public static Func<object, string, ECodeFramework?, bool> EditableFilter { get; set; }

        /// <summary>
        /// Raised after a value was written through the grid (not for changes made elsewhere).
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> PropertyEdited;

        public object Instance
        {
            get { return GetValue(InstanceProperty); }
            set { SetValue(InstanceProperty, value); }
        }

        public object[] Instances
        {
            get { return (object[])GetValue(InstancesProperty); }
            set { SetValue(InstancesProperty, value); }
        }

        public bool Categorized
        {
            get { return (bool)GetValue(CategorizedProperty); }
            set { SetValue(CategorizedProperty, value); }
        }

        public bool FilterProperties
        {
            get { return (bool)GetValue(FilterPropertiesProperty); }
            set { SetValue(FilterPropertiesProperty, value); }
        }

        public ECodeFramework? TargetFramework
        {
            get { return (ECodeFramework?)GetValue(TargetFrameworkProperty); }
            set { SetValue(TargetFrameworkProperty, value); }
        }

        public double NameWidth
        {
            get { return (double)GetValue(NameWidthProperty); }
            set { SetValue(NameWidthProperty, value); }
        }

        public bool ShowPreview
        {
            get { return (bool)GetValue(ShowPreviewProperty); }
            set { SetValue(ShowPreviewProperty, value); }
        }

        /// <summary>
        /// PropertyCategory items when Categorized, else Property items.
        /// </summary>
        public IEnumerable Properties
        {
            get { return (IEnumerable)GetValue(PropertiesProperty); }
        }

        /// <summary>
        /// The property whose editor has (or last had) the focus.
        /// </summary>
        public Property SelectedProp
        {
            get { return (Property)GetValue(SelectedPropProperty); }
        }

        /// <summary>
        /// Either part may be missing from a custom template; UpdateInstanceName checks both for
        /// null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _instanceName = GetTemplateChild("PART_InstanceName") as TextBlock;
            _instanceType = GetTemplateChild("PART_InstanceType") as TextBlock;
            UpdateInstanceName();
        }

        /// <summary>
        /// Selects the property and puts the focus into its editor.
        /// </summary>
        public void FocusProp(Property prop)
        {
            if (prop == null)
                return;

            // Every Expander whose category holds the property is expanded, and UpdateLayout runs,
            // so the row's editor exists in the visual tree before the search below.
            SetValue(SelectedPropPropertyKey, prop);
            foreach (Expander expander in FindChildren<Expander>(this))
            {
                var category = expander.DataContext as PropertyCategory;
                if (category != null && category.Items.Contains(prop))
                    expander.IsExpanded = true;
            }
            UpdateLayout();

            // The editor is matched by name and by holding this exact Property as its Content.
            ContentPresenter editor = FindChildren<ContentPresenter>(this).FirstOrDefault(cp => cp.Name == EditorName && cp.Content == prop);
            if (editor == null)
                return;

            editor.BringIntoView();
            // The first focusable, enabled, visible element, in depth-first visual order, receives
            // the focus.
            UIElement target = FindChildren<UIElement>(editor).FirstOrDefault(e => e.Focusable && e.IsEnabled && e.IsVisible);
            if (target != null)
            {
                target.Focus();
                var box = target as TextBox;
                if (box != null)
                    box.SelectAll();
            }
        }

        /// <summary>
        /// Reads the shown values again (the objects may have changed without telling).
        /// </summary>
        public void Refresh()
        {
            // Each shown property raises PropertyChanged("Value"), so every editor binding reads
            // the value again.
            foreach (Property p in _shown)
                p.OnPropertyValueChanged();
            UpdateInstanceName();
        }

        private static void OnInstanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (PropertyGrid)d;
            if (grid._switchingInstance)
                return;

            grid._switchingInstance = true;
            // SetCurrentValue changes the value without replacing a binding set on Instances.
            grid.SetCurrentValue(InstancesProperty, null);
            grid._switchingInstance = false;
            grid.BuildProperties();
        }

        private static void OnInstancesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (PropertyGrid)d;
            if (grid._switchingInstance)
                return;

            // one object in the list is shown as that object
            var instances = (object[])e.NewValue;
            grid._switchingInstance = true;
            // Instances [a] gives Instance = a; [a, b], an empty array or null gives Instance =
            // null.
            grid.SetCurrentValue(InstanceProperty, instances != null && instances.Length == 1 ? instances[0] : null);
            grid._switchingInstance = false;
            grid.BuildProperties();
        }

        private static void OnListOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyGrid)d).BuildProperties();
        }

        private void BuildProperties()
        {
            // Properties from the previous list are detached so that a late edit on one no longer
            // raises PropertyEdited.
            foreach (Property p in _shown)
                p.Edited -= OnPropertyEdited;
            _shown.Clear();
            SetValue(SelectedPropPropertyKey, null);

            object instance = Instance;
            object[] instances = Instances;
            // Instance takes precedence; with one element in Instances it is already set to that
            // element, so the second branch only handles two or more.
            if (instance != null)
                _shown.AddRange(ReadProperties(instance));
            else if (instances != null && instances.Length > 1)
                _shown.AddRange(ReadSharedProperties(instances));

            // Ordinal, case-insensitive. GroupBy keeps this order inside each group, and the
            // groups are then sorted by name; a property with no category goes under
            // CategoryAttribute.Default.
            _shown.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            foreach (Property p in _shown)
                p.Edited += OnPropertyEdited;

            if (Categorized)
            {
                SetValue(PropertiesPropertyKey, _shown
                    .GroupBy(p => p.Descriptor.Category ?? CategoryAttribute.Default.Category)
                    .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                    .Select(g => new PropertyCategory(g.Key, g.ToList()))
                    .ToList());
            }
            else
            {
                // A new list each rebuild, so the published value is a different object from the
                // previous one.
                SetValue(PropertiesPropertyKey, _shown.ToList());
            }
            UpdateInstanceName();
        }

        private List<Property> ReadProperties(object instance)
        {
            var list = new List<Property>();
            // A property is kept only if it is browsable and passes IsEditable.
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(instance))
            {
                if (pd.IsBrowsable && IsEditable(instance, pd.Name))
                    list.Add(new Property(instance, pd));
            }
            return list;
        }

        // the properties every object has, with the same name and type
        private List<Property> ReadSharedProperties(object[] instances)
        {
            // One name-to-Property table per object; when a name occurs twice, the first
            // occurrence is kept.
            var byName = new Dictionary<string, Property>[instances.Length];
            for (int i = 0; i < instances.Length; i++)
            {
                byName[i] = new Dictionary<string, Property>();
                foreach (Property p in ReadProperties(instances[i]))
                {
                    if (!byName[i].ContainsKey(p.Name))
                        byName[i].Add(p.Name, p);
                }
            }

            var list = new List<Property>();
            // Each of the first object's properties is checked against every other object and
            // needs the same name and the exact same PropertyType. For example, with Width double
            // on a and b but int on c, Width is dropped. The loop stops at the first mismatch.
            foreach (Property first in byName[0].Values)
            {
                var parts = new Property[instances.Length];
                parts[0] = first;
                bool shared = true;
                for (int i = 1; i < instances.Length && shared; i++)
                {
                    Property p;
                    shared = byName[i].TryGetValue(first.Name, out p) && p.PropertyType == first.PropertyType;
                    parts[i] = p;
                }
                // The MultiProperty takes its descriptor from parts[0], so the first object's
                // category decides its group.
                if (shared)
                    list.Add(new MultiProperty(parts));
            }
            return list;
        }

        private bool IsEditable(object instance, string propertyName)
        {
            var filter = EditableFilter;
            // The filter is consulted only when FilterProperties is on and a filter has been
            // assigned; otherwise every property passes.
            return !FilterProperties || filter == null || filter(instance, propertyName, TargetFramework);
        }

        private void OnPropertyEdited(object sender, ValueChangedEventArgs e)
        {
            // The sender is the grid; e.Property is the Property that was written, which for a
            // MultiProperty also lists the changed objects through GetChanges.
            PropertyEdited?.Invoke(this, e);
        }

        private void UpdateInstanceName()
        {
            string name = null;
            string typeName = null;
            object instance = Instance;
            object[] instances = Instances;
            if (instance != null)
            {
                // The name is read from a string property called Name, if the object has one; the
                // type is the short type name.
                PropertyDescriptor pd = TypeDescriptor.GetProperties(instance)["Name"];
                name = pd != null ? pd.GetValue(instance) as string : null;
                typeName = instance.GetType().Name;
            }
            else if (instances != null && instances.Length > 1)
            {
                // With several objects no name is shown, and the type name only when every object
                // is non-null and of exactly the same type.
                Type type = instances[0] != null ? instances[0].GetType() : null;
                if (type != null && instances.All(i => i != null && i.GetType() == type))
                    typeName = type.Name;
            }

            if (_instanceName != null)
                _instanceName.Text = name ?? string.Empty;
            if (_instanceType != null)
                _instanceType.Text = typeName ?? string.Empty;
        }

        #region Editors

        // the Property of the row an element sits in (editors have the Property as DataContext)
        private Property GetRowProperty(object element)
        {
            var fe = element as FrameworkElement;
            var fce = element as FrameworkContentElement;
            // Editors and their inner elements inherit the row's Property as DataContext; content
            // elements are covered too.
            var prop = (fe != null ? fe.DataContext : fce != null ? fce.DataContext : null) as Property;
            // Only properties currently in _shown count, so elements bound to some other Property
            // do not change the selection.
            return prop != null && _shown.Contains(prop) ? prop : null;
        }

        private void OnEditorGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Property prop = GetRowProperty(e.NewFocus);
            if (prop != null)
                SetValue(SelectedPropPropertyKey, prop);
        }

        private void OnRowMouseDown(object sender, MouseButtonEventArgs e)
        {
            Property prop = GetRowProperty(e.OriginalSource);
            if (prop != null)
                SetValue(SelectedPropPropertyKey, prop);
        }

        private void OnEditorLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var box = e.OriginalSource as TextBox;
            // Losing the focus commits the default text editor only, recognised by its name.
            if (box != null && box.Name == ValueTextName)
                CommitText(box);
        }

        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            var box = e.OriginalSource as TextBox;
            if (box == null || box.Name != ValueTextName)
                return;

            // Enter commits and keeps the focus with the text selected. Escape discards the typing
            // by restoring the text from the current value. Both mark the key handled.
            if (e.Key == Key.Return)
            {
                CommitText(box);
                box.SelectAll();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                var prop = box.DataContext as Property;
                if (prop != null)
                    box.SetCurrentValue(TextBox.TextProperty, prop.ConvertToText(prop.Value));
                box.SelectAll();
                e.Handled = true;
            }
        }

        // the default text editor writes on Enter and when it loses the focus
        private static void CommitText(TextBox box)
        {
            var prop = box.DataContext as Property;
            if (prop == null || box.IsReadOnly)
                return;

            // Comparing text forms means unchanged text writes nothing and raises no
            // PropertyEdited.
            if (box.Text != prop.ConvertToText(prop.Value))
            {
                prop.Value = box.Text;
                // The text is reset from the value read back, in its canonical form; typing "1.50"
                // into a double shows "1.5" afterwards.
                box.SetCurrentValue(TextBox.TextProperty, prop.ConvertToText(prop.Value));
            }
        }

        private void OnEditorClick(object sender, RoutedEventArgs e)
        {
            // The CheckBox raises ButtonBase.Click, which bubbles up to here.
            var check = e.OriginalSource as CheckBox;
            if (check == null || check.Name != ValueCheckName)
                return;

            var prop = check.DataContext as Property;
            if (prop != null && !prop.IsReadOnly)
                prop.Value = check.IsChecked == true;
        }

        private void OnEditorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = e.OriginalSource as ComboBox;
            if (combo == null || combo.Name != ValueEnumName)
                return;

            var prop = combo.DataContext as Property;
            // The comparison with the current value skips selection changes caused by the combo
            // following the value itself, and a null selection is never written.
            if (prop != null && !prop.IsReadOnly && combo.SelectedItem != null && !Equals(combo.SelectedItem, prop.Value))
                prop.Value = combo.SelectedItem;
        }

        // the thumb between name and value sets the width of the name column
        private void OnSplitterDragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = e.OriginalSource as Thumb;
            if (thumb == null || thumb.Name != NameSplitterName)
                return;

            // For example, NameWidth 120 dragged +300 in a grid 350 wide gives 420, capped to 330.
            // The cap applies only when the grid is wider than 40, and the result is never below
            // 20.
            double width = NameWidth + e.HorizontalChange;
            if (ActualWidth > 40)
                width = Math.Min(width, ActualWidth - 20);
            NameWidth = Math.Max(20, width);
            e.Handled = true;
        }

        private static IEnumerable<T> FindChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            // A lazy, depth-first, pre-order walk; it continues below each match, so nested
            // matches are yielded too.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T;
                if (found != null)
                    yield return found;
                foreach (T grandChild in FindChildren<T>(child))
                    yield return grandChild;
            }
        }

        #endregion
    }
}
