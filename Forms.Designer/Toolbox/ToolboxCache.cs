/*
 * Indexes toolbox definitions by control type for one document type: which controls are
 * localizable, which properties each control exposes for editing, which control configures a given
 * object type, and each control's value mappings. CacheToolboxes must run first. It walks every
 * toolbox group and also the register-only groups, which feed localizability, editable properties
 * and the type-to-item map but are not published as groups. Lookups then read these dictionaries,
 * and GetLocalizableProperties fills a per-type reflection cache lazily from the editable-property
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Calrerix.Studio.Configuration;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.Studio.Toolbox
{
	//----------------------------------------------------
	class ToolboxCache
	{
		/// <summary>
		/// Maps a configured object type to the control type that configures it; a later item with
		/// the same configured type overwrites an earlier one.
		/// </summary>
		Dictionary<Type, Type> _configuredObjects;
		Dictionary<Type, SourceMappingBase[]> _valueMappings;
		Dictionary<Type, EditableProperty[]> _editableProps;
		Dictionary<Type, ToolboxItem> _type2Item;
		/// <summary>
		/// Filled lazily by GetLocalizableProperties; once a type has an entry, even an empty
		/// array, it is not computed again.
		/// </summary>
		Dictionary<Type, PropertyInfo[]> _localizablePropsCache;
		/// <summary>
		/// A list, so a control type that appears in several groups is added more than once;
		/// Contains still answers correctly.
		/// </summary>
		List<Type> _localizableControls;
		ToolboxGroup[] _groups;

		public ToolboxGroup[] Groups
		{
			get { return _groups; }
		}
		
		public ToolboxCache()
		{
			_configuredObjects = new Dictionary<Type, Type>();
			_valueMappings = new Dictionary<Type, SourceMappingBase[]>();
			_editableProps = new Dictionary<Type, EditableProperty[]>();
			_type2Item = new Dictionary<Type, ToolboxItem>();
			_localizablePropsCache = new Dictionary<Type, PropertyInfo[]>();
			_localizableControls = new List<Type>();
		}
		//--------------------------

		public void CacheToolboxes(IEnumerable<ToolboxDefinition> toolboxDefinitions)
		{
			List<ToolboxGroup> groups = new List<ToolboxGroup>();
			foreach (ToolboxDefinition toolboxInfo in toolboxDefinitions)
			{
				// Only regular groups are published through Groups; register-only groups handled
				// below stay out of the visible toolbox.
				groups.AddRange(toolboxInfo.Groups);
				foreach (ToolboxGroup toolboxGroup in toolboxInfo.Groups)
				{
					CacheIsLocalizable(toolboxGroup);
					CacheEditableProperties(toolboxGroup, toolboxInfo);
					CacheConfiguredObject(toolboxGroup);
					CacheValueMappings(toolboxGroup);
				}
				// This for groups only with register info, but no toolbox.
				foreach (ToolboxGroup toolboxGroup in toolboxInfo.RegOnlyGroups)
				{
					CacheIsLocalizable(toolboxGroup);
					CacheEditableProperties(toolboxGroup, toolboxInfo);
					foreach (ToolboxItem item in toolboxGroup.Items)
					{
						_type2Item[item.ControlType] = item;
					}
				}
			}

			// Each call replaces the group list, whereas the dictionaries keep the entries from
			// earlier calls.
			_groups = groups.ToArray();
		}
		//--------------------------

		public bool IsLocalizable(Type controlType)
		{
			return _localizableControls.Contains(controlType);
		}
		//--------------------------

		public EditableProperty[] GetEditableProperties(Type forType)
		{
			EditableProperty[] props;
			if (_editableProps.TryGetValue(forType, out props))
				return props;

			// Falls back to the first base type of forType met while enumerating the keys; with
			// several cached ancestors, enumeration order decides, not nearness. Returns null when
			// no key matches.
			foreach (Type t in _editableProps.Keys)
			{
				if (forType.IsSubclassOf(t))
					return _editableProps[t];
			}
			return null;
		}

		public Type GetConfiguringObjectType(Type configuredType)
		{
			Type corrType;
			if (_configuredObjects.TryGetValue(configuredType, out corrType))
				return corrType;
			return null;
		}
		//--------------------------

		public PropertyInfo[] GetLocalizableProperties(Type forType)
		{
			PropertyInfo prop;
			PropertyInfo[] localizableProperties;
			// On a miss, takes the editable properties flagged localizable, resolves each by name
			// through reflection, keeps those typed string or object, and stores the result,
			// possibly empty, so reflection runs once per type.
			if (!_localizablePropsCache.TryGetValue(forType, out localizableProperties))
			{
				List<PropertyInfo> propList = new List<PropertyInfo>();
				foreach (EditableProperty prp in GetEditableProperties(forType) ?? new EditableProperty[0])
				{
					if (prp.IsLocalizable)
					{
						// Looking first at properties declared on forType itself picks a
						// redeclared property over a hidden base one, where plain
						// GetProperty(name) would throw an ambiguous-match error; the plain lookup
						// then covers inherited properties.
						prop = forType.GetProperty(prp.Name, BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
						if (prop == null)
							prop = forType.GetProperty(prp.Name);

						if (prop != null)
						{
							// Other property types are skipped, so a localizable property typed
							// double never appears in the result.
							if (prop.PropertyType == typeof(string) || prop.PropertyType == typeof(object))
								propList.Add(prop);
						}
					}
				}

				localizableProperties = propList.ToArray();
				_localizablePropsCache[forType] = localizableProperties;
			}
			return localizableProperties;
		}

		public ToolboxItem GetItem(Type forType)
		{
			ToolboxItem item;
			if (_type2Item.TryGetValue(forType, out item))
				return item;
			return null;
		}

		public SourceMappingBase[] GetSourceMapping(Type forType)
		{
			SourceMappingBase[] mappings;
			if (_valueMappings.TryGetValue(forType, out mappings))
				return mappings;
			return null;
		}
		//--------------------------

		void CacheEditableProperties(ToolboxGroup toolboxGroup, ToolboxDefinition toolboxInfo)
		{
			// Builds each item's list in layers: definition-wide properties, group properties, the
			// item's own, then configuration-allowed properties not yet named, and finally removes
			// configuration-denied names.
			List<EditableProperty> props = new List<EditableProperty>();
			if (toolboxInfo != null)
				props.AddRange(toolboxInfo.EditableProperties);
			props.AddRange(toolboxGroup.EditableProperties);

			// Editable properties from each ToolboxItem are different - union props and item props.
			List<EditableProperty> itemProps = new List<EditableProperty>();
			foreach (ToolboxItem item in toolboxGroup.Items)
			{
				itemProps = new List<EditableProperty>();
				itemProps.AddRange(props);
				itemProps.AddRange(item.EditableProperties);

				foreach (var cp in ConfigControlsProperties.GetAllowed(item.ControlType))
				{
					if (!itemProps.ContainsName(cp.Name))
						itemProps.Add(cp);
				}
				foreach (var dp in ConfigControlsProperties.GetDenied(item.ControlType))
					itemProps.RemoveName(dp.Name);

				// Controls implementing IDesignerComponent lose the layout, border, focus,
				// padding, alignment, opacity, tab-order, tooltip and visibility properties,
				// whatever the earlier layers added.
				if (typeof(Calrerix.Controls.Design.IDesignerComponent).IsAssignableFrom(item.ControlType))
				{
					itemProps.RemoveName(System.Windows.Controls.Canvas.TopProperty.Name);
					itemProps.RemoveName(System.Windows.Controls.Canvas.LeftProperty.Name);
					itemProps.RemoveName(System.Windows.FrameworkElement.WidthProperty.Name);
					itemProps.RemoveName(System.Windows.FrameworkElement.HeightProperty.Name);
					itemProps.RemoveName(System.Windows.Controls.Border.BorderBrushProperty.Name);
					itemProps.RemoveName(System.Windows.Controls.Border.BorderThicknessProperty.Name);
					itemProps.RemoveName(System.Windows.UIElement.FocusableProperty.Name);
					itemProps.RemoveName(System.Windows.FrameworkElement.MarginProperty.Name);
					itemProps.RemoveName(System.Windows.Controls.Control.PaddingProperty.Name);
					itemProps.RemoveName(System.Windows.Controls.Control.HorizontalContentAlignmentProperty.Name);
					itemProps.RemoveName(System.Windows.Controls.Control.VerticalContentAlignmentProperty.Name);
					itemProps.RemoveName(System.Windows.UIElement.OpacityProperty.Name);
					itemProps.RemoveName(System.Windows.Controls.Control.TabIndexProperty.Name);
					itemProps.RemoveName(System.Windows.FrameworkElement.ToolTipProperty.Name);
					itemProps.RemoveName(System.Windows.UIElement.VisibilityProperty.Name);
				}
				// Keyed by control type, so an item for the same type in a later group or
				// definition replaces both the earlier property list and the item.
				_editableProps[item.ControlType] = itemProps.ToArray();
				_type2Item[item.ControlType] = item;
			}
		}
		//--------------------------

		void CacheIsLocalizable(ToolboxGroup toolboxGroup)
		{
			foreach (ToolboxItem item in toolboxGroup.Items)
			{
				// A control counts as localizable when its item says so or its type implements
				// ILocalizableControl.
				if (item.IsLocalizable || typeof(Calrerix.Controls.Design.ILocalizableControl).IsAssignableFrom(item.ControlType))
					_localizableControls.Add(item.ControlType);
			}
		}
		//--------------------------

		void CacheConfiguredObject(ToolboxGroup toolboxGroup)
		{
			foreach (ToolboxItem item in toolboxGroup.Items)
			{
				if (item.ConfiguredObjectType != null)
					_configuredObjects[item.ConfiguredObjectType] = item.ControlType;
			}
		}
		//--------------------------

		void CacheValueMappings(ToolboxGroup toolboxGroup)
		{
			foreach (ToolboxItem item in toolboxGroup.Items)
			{
				// Items without mappings add no entry, so GetSourceMapping returns null for their
				// control types.
				if (item.ValueMappings != null)
					_valueMappings[item.ControlType] = item.ValueMappings;
			}
		}
		//--------------------------
	}
}
