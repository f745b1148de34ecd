/*
 * Editable properties the user configures per control type, on top of the toolbox definitions:
 * "allowed" ones are added to a control's property grid, "denied" ones are taken away
 * (ToolboxCache). They are kept in the studio settings (Global section, key ControlsProperties)
 * as XML in the toolbox definitions' property form:
 *
 *   <ControlsProperties>
 *     <Control Type="Calrerix.Forms.Silverlight.Controls.NDTextBox">
 *       <Allowed><Property Name="MaxLength" /></Allowed>
 *       <Denied><Property Name="ToolTip" /></Denied>
 *     </Control>
 *   </ControlsProperties>
 *
 * The setting is read once; without it every control gets no extra and no denied property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Core.Toolbox;

namespace Calrerix.Studio.Configuration
{
	static class ConfigControlsProperties
	{
		private const string SettingKey = "ControlsProperties";

		private static Dictionary<string, EditableProperty[]> _allowed;
		private static Dictionary<string, EditableProperty[]> _denied;

		/// <summary>
		/// Properties configured to be editable for the control type.
		/// </summary>
		public static IEnumerable<EditableProperty> GetAllowed(Type controlType)
		{
			Load();
			return Find(_allowed, controlType);
		}

		/// <summary>
		/// Properties configured not to be editable for the control type.
		/// </summary>
		public static IEnumerable<EditableProperty> GetDenied(Type controlType)
		{
			Load();
			return Find(_denied, controlType);
		}

		private static IEnumerable<EditableProperty> Find(Dictionary<string, EditableProperty[]> props, Type controlType)
		{
			EditableProperty[] found;
			if (controlType != null && props.TryGetValue(controlType.FullName, out found))
				return found;
			return Enumerable.Empty<EditableProperty>();
		}

		private static void Load()
		{
			if (_allowed != null)
				return;

			var allowed = new Dictionary<string, EditableProperty[]>();
			var denied = new Dictionary<string, EditableProperty[]>();
			string xml = StudioConfig.GetString(KnownSections.Global, SettingKey);
			if (!string.IsNullOrWhiteSpace(xml))
			{
				var doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				foreach (XmlElement control in doc.DocumentElement.SelectNodes("Control"))
				{
					string typeName = control.GetAttribute("Type");
					allowed[typeName] = LoadProperties(control.SelectNodes("Allowed/Property"));
					denied[typeName] = LoadProperties(control.SelectNodes("Denied/Property"));
				}
			}
			_denied = denied;
			_allowed = allowed;
		}

		private static EditableProperty[] LoadProperties(XmlNodeList nodes)
		{
			// EditableProperty.Load returns null for an entry it skips
			return nodes.Cast<XmlNode>().Select(EditableProperty.Load).Where(p => p != null).ToArray();
		}
	}
}
