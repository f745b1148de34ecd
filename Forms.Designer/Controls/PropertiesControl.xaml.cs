/*
 * Wraps the property grid (propGrid) together with a name box, passing the selected object or
 * objects, target framework, filter and preview settings on to the grid. Any edit made in the
 * grid, and any committed name edit, is reported to the owning tab document through
 * OnDesignPropertyChanged. SetInstance or SetInstances must run first, because changes are only
 * reported once an owner is set. For a FrameworkElement, the name box becomes editable. A Property
 * wrapper on its Name descriptor is also subscribed, so renames made elsewhere refresh both the
 * box and the grid template.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.Studio.Properties;
using WPG;
using WPG.Data;

namespace Calrerix.Studio.Controls
{
	/// <summary>
	/// Interaction logic for PropertiesControl.xaml
	/// </summary>
	public partial class PropertiesControl : UserControl
	{
		/// <summary>
		/// Red border brush that marks a rejected name. txtName_LostFocus compares against this
		/// same instance to detect a pending error.
		/// </summary>
		private static SolidColorBrush brushNameError = new SolidColorBrush(Colors.Red);

		/// <summary>
		/// Shows or collapses panelName through OnShowNameEditChanged, and defaults to true.
		/// </summary>
		public static DependencyProperty ShowNameEditProperty = DependencyProperty.Register("ShowNameEdit", typeof(bool), typeof(PropertiesControl),
			new PropertyMetadata(true, OnShowNameEditChanged));

		private ITabDocument _instanceOwner;
		/// <summary>
		/// Wrapper over the current element's Name descriptor, kept so its ValueChanged handler can
		/// be detached when the selection changes.
		/// </summary>
		private Property _propName;

		public PropertiesControl()
		{
			InitializeComponent();
			propGrid.PropertyEdited += propGrid_EditablePropertyChanged;
		}

		public void FocusLastProperty()
		{
			propGrid.FocusProp(propGrid.SelectedProp);
		}

		public void Reset()
		{
			propGrid.Instance = null;
			propGrid.Instances = null;
		}

		/// <summary>
		/// Focuses the first listed name that exists in the grid, trying names in order. In
		/// categorized mode, every category is searched for one name before the next name is tried.
		/// If nothing matches, nothing happens.
		/// </summary>
		internal void FocusProperty(string[] propertyNames)
		{
			Property p = null;
			foreach (var name in propertyNames)
			{
				string propName = name;
				if (propGrid.Categorized)
				{
					foreach (var cat in propGrid.Properties.OfType<PropertyCategory>())
					{
						p = cat.Items.OfType<Property>().FirstOrDefault(p1 => p1.Name == propName);
						if (p != null)
						{
							propGrid.FocusProp(p);
							return;
						}
					}
				}
				else
				{
					p = propGrid.Properties.OfType<Property>().FirstOrDefault(p1 => p1.Name == propName);
					if (p != null)
					{
						propGrid.FocusProp(p);
						return;
					}
				}
			}
		}

		/// <summary>
		/// The name box and subscription are rebuilt only when the instance reference changes. The
		/// owner is replaced on every call, even for the same object.
		/// </summary>
		public void SetInstance(object value, ITabDocument instanceOwner)
		{
			if (propGrid.Instance != value)
			{
				// The old handler is detached first, otherwise the previous element's renames
				// would still rewrite the box.
				if (_propName != null)
				{
					_propName.ValueChanged -= InstanceName_ValueChanged;
					_propName = null;
				}
				txtName.IsReadOnly = true;
				if (value == null)
				{
					txtName.Text = "<no name>";
					txtName.Foreground = SystemColors.GrayTextBrush;
				}
				else
				{
					FrameworkElement fe = value as FrameworkElement;
					if (fe != null)
					{
						txtName.IsReadOnly = false;
						SetTextName(fe.Name);
						_propName = new Property(fe, System.ComponentModel.TypeDescriptor.GetProperties(fe).Find("Name", false));
						_propName.ValueChanged += InstanceName_ValueChanged;
					}
					else
					{
						// Non-element objects show a read-only name: the ProxyName of a proxy, or
						// "<no name>" for anything else.
						IToolboxPropertiesProxy p = value as IToolboxPropertiesProxy;
						SetTextName(p != null ? p.ProxyName : null);
					}
				}
				propGrid.Instance = value;
			}
			_instanceOwner = instanceOwner;
		}

		/// <summary>
		/// A multiple selection always makes the name box read-only.
		/// </summary>
		public void SetInstances(object[] values, ITabDocument instanceOwner)
		{
			txtName.IsReadOnly = true;
			SetTextName("<multiple controls>");
			propGrid.Instances = values;
			_instanceOwner = instanceOwner;
		}

		public void Refresh()
		{
			// Grid refreshes are skipped until an owner has been set.
			if (_instanceOwner != null)
				propGrid.Refresh();
		}

		public object Instance
		{
			get { return propGrid.Instance; }
		}

		public ECodeFramework? TargetFramework
		{
			get { return propGrid.TargetFramework; }
			set { propGrid.TargetFramework = value; }
		}

		/// <summary>
		/// The getter prefers the element's Name and falls back to the proxy's Name. The setter
		/// acts only on FrameworkElements: it reports a change only when the name differs, and if
		/// assignment throws, it shows the error, reddens the border and restores the old name.
		/// </summary>
		private string InstanceName
		{
			get
			{
				FrameworkElement fe = Instance as FrameworkElement;
				IToolboxPropertiesProxy p = Instance as IToolboxPropertiesProxy;
				return (fe != null ? fe.Name : null) ?? (p != null ? p.Name : null);
			}
			set
			{
				var fe = Instance as FrameworkElement;
				if (fe != null)
				{
					string oldName = fe.Name;
					try
					{
						borderName.ClearValue(Border.BorderBrushProperty);
						if (oldName != value)
						{
							fe.Name = value;
							OnDesignPropertyChanged("Name", oldName);
						}
					}
					catch (Exception ex)
					{
						ShowPropertyError(borderName, "Name", ex.Message);
						fe.Name = oldName;
					}
				}
			}
		}

		public bool ShowNameEdit
		{
			get { return (bool)GetValue(ShowNameEditProperty); }
			set { SetValue(ShowNameEditProperty, value); }
		}

		public bool ShowPreview
		{
			get { return (bool)GetValue(ShowPreviewProperty); }
			set { SetValue(ShowPreviewProperty, value); }
		}

		public bool FilterProperties
		{
			get { return propGrid.FilterProperties; }
			set { propGrid.FilterProperties = value; }
		}

		/// <summary>
		/// After the message, the selected grid property is told that its value changed.
		/// </summary>
		internal void ShowPropertyException(Exception ex)
		{
			MessageBox.Show(App.CurrentMainWindow, StrHelper.BuildErrorMessage(ex), Calrerix.Studio.Properties.Resources.CaptionPropValueErr, MessageBoxButton.OK, MessageBoxImage.Hand);
			var prop = propGrid.SelectedProp;
			if (prop != null)
				prop.OnPropertyValueChanged();
		}

		private void ShowPropertyError(Border errBorder, string propertyName, string errMessage)
		{
			if (errBorder != null)
				errBorder.BorderBrush = brushNameError;
			// The message is built from the property name, the type name of the grid's single
			// instance and the exception text.
			MessageBox.Show(App.CurrentMainWindow, string.Format(Calrerix.Studio.Properties.Resources.ErrPropValue,
				propertyName, propGrid.Instance.GetType().Name, errMessage),
				Calrerix.Studio.Properties.Resources.CaptionPropValueErr, MessageBoxButton.OK, MessageBoxImage.Hand);
		}

		/// <summary>
		/// When the box is editable, the grayed placeholder is replaced by the real name, which is
		/// selected for overwriting, or by an empty box if there is no name.
		/// </summary>
		private void FocusTextName()
		{
			if (!txtName.IsReadOnly)
			{
				if (string.IsNullOrEmpty(InstanceName))
				{
					txtName.Text = string.Empty;
				}
				else
				{
					txtName.Text = InstanceName;
					txtName.SelectAll();
				}
				txtName.Foreground = SystemColors.WindowTextBrush;
			}
		}

		private void SetTextName(string name)
		{
			// Read-only names are shown gray and editable ones in normal text. Any error highlight
			// is cleared.
			txtName.Text = string.IsNullOrEmpty(name) ? "<no name>" : name;
			txtName.Foreground = txtName.IsReadOnly ? SystemColors.GrayTextBrush : SystemColors.WindowTextBrush;
			borderName.ClearValue(Border.BorderBrushProperty);
		}

		/// <summary>
		/// Does nothing without an owner. A MultiProperty.Change[] old value becomes one
		/// PropertyChange per instance, passed as the third argument. Any other value becomes a
		/// single PropertyChange for the grid's current instance.
		/// </summary>
		private void OnDesignPropertyChanged(string propertyName, object oldValue)
		{
			if (_instanceOwner != null)
			{
				MultiProperty.Change[] oldArr = oldValue as MultiProperty.Change[];
				if (oldArr != null)
				{
					PropertyChange[] ch = new PropertyChange[oldArr.Length];
					for (int i = 0; i < oldArr.Length; i++)
					{
						ch[i] = new PropertyChange(oldArr[i].Instance, oldArr[i].OldValue);
					}
					_instanceOwner.OnDesignPropertyChanged(propertyName, null, ch);
				}
				else
				{
					_instanceOwner.OnDesignPropertyChanged(propertyName, new PropertyChange(propGrid.Instance, oldValue), null);
				}
			}
		}

		private static void OnShowNameEditChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var prop = d as PropertiesControl;
			if (prop != null)
				prop.panelName.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Forwards to propGrid.ShowPreview through OnShowPreviewChanged, and defaults to true.
		/// </summary>
		public static DependencyProperty ShowPreviewProperty = DependencyProperty.Register("ShowPreview", typeof(bool), typeof(PropertiesControl),
			new PropertyMetadata(true, OnShowPreviewChanged));

		private static void OnShowPreviewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var prop = d as PropertiesControl;
			if (prop != null)
				prop.propGrid.ShowPreview = (bool)e.NewValue;
		}

		/// <summary>
		/// Keeps the name box and the template's PART_InstanceName text block in step however the
		/// Name is changed.
		/// </summary>
		private void InstanceName_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			SetTextName((string)_propName.Value);
			if (propGrid.Template != null)
			{
				// The template may lack this part, so a missing element is simply skipped.
				var tb = propGrid.Template.FindName("PART_InstanceName", propGrid) as TextBlock;
				if (tb != null)
					tb.Text = (string)_propName.Value;
			}
		}

        /// <summary>
        /// Multi-selection edits pass their per-instance changes in place of a single old value.
        /// </summary>
        private void propGrid_EditablePropertyChanged(object sender, ValueChangedEventArgs e)
		{
			var mp = e.Property as MultiProperty;
			if (mp != null)
			{
				OnDesignPropertyChanged(mp.Name, mp.GetChanges());
			}
			else
			{
				OnDesignPropertyChanged(e.Property.Name, e.OldValue);
			}
		}

		private void txtName_GotFocus(object sender, RoutedEventArgs e)
		{
			FocusTextName();
		}

		private void txtName_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!txtName.IsReadOnly)
			{
				InstanceName = txtName.Text;
				// SetTextName clears the border, so the red state is captured beforehand and
				// reapplied, keeping a failed rename visible.
				bool nameError = borderName.BorderBrush == brushNameError;
				SetTextName(InstanceName);
				if (nameError)
					borderName.BorderBrush = brushNameError;
			}
		}

		private void txtName_KeyDown(object sender, KeyEventArgs e)
		{
			if (!txtName.IsReadOnly)
			{
				FrameworkElement fe = Instance as FrameworkElement;
				if (fe != null)
				{
					// SystemKey is also checked so that keys arriving as system keys, such as with
					// Alt held, still count.
					if (e.Key == Key.Return || e.SystemKey == Key.Return)
					{
						InstanceName = txtName.Text;
						e.Handled = true;
					}
					else if (e.Key == Key.Escape || e.SystemKey == Key.Escape)
					{
						// Reassigning the unchanged name only clears the error border.
						// FocusTextName then reloads the real name into the box.
						InstanceName = fe.Name;
						FocusTextName();
						e.Handled = true;
					}
				}
			}
		}
	}
}
