/*
 * Templated WPF control that shows toolbox groups through its Groups dependency property. Callers
 * clear it and add groups taken from toolbox definitions, each ToolboxGroup wrapped in a new
 * ToolboxViewGroup.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Data = Calrerix.Studio.Toolbox.Data;
using Calrerix.Studio.Core.Toolbox;

namespace Calrerix.Studio.Toolbox
{
	class ToolboxControl : Control
	{
		/// <summary>
		/// The default value is a single collection created at registration, so every instance that
		/// never sets Groups shares it, and Clear or AddGroup on one affects them all.
		/// </summary>
		public static readonly DependencyProperty GroupsProperty = 
			DependencyProperty.Register("Groups", typeof(ObservableCollection<Data.ToolboxViewGroup>), typeof(ToolboxControl),
			new FrameworkPropertyMetadata(new ObservableCollection<Data.ToolboxViewGroup>()));
		//--------------------------

		static ToolboxControl()
		{
			// Points the default style key at this type so WPF looks up its template in the theme
			// resources.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolboxControl), new FrameworkPropertyMetadata(typeof(ToolboxControl)));
		}
		//-------------------------
		
		public ObservableCollection<Data.ToolboxViewGroup> Groups
		{
			get { return (ObservableCollection<Data.ToolboxViewGroup>)GetValue(GroupsProperty); }
			set { SetValue(GroupsProperty, value); }
		}
		//-------------------------
		
		public void Clear()
		{
			Groups.Clear();
		}
		//--------------------------
		
		public void AddGroups(ToolboxDefinition toolboxInfo)
		{
			if (toolboxInfo != null)
				AddGroups(toolboxInfo.Groups);
		}
		//-------------------------
		
		public void AddGroups(ToolboxGroup[] toolboxGroups)
		{
			foreach (ToolboxGroup tgp in toolboxGroups)
				AddGroup(tgp);
		}
		//-------------------------
		
		public void AddGroup(ToolboxGroup toolboxGroup)
		{
 			AddGroup(new Data.ToolboxViewGroup(toolboxGroup));
		}
		//-------------------------
		
		public void AddGroup(Data.ToolboxViewGroup group)
		{
			// Contains compares references, since ToolboxViewGroup does not override Equals, so a
			// second wrapper built from the same ToolboxGroup is still added.
			if (!Groups.Contains(group))
				Groups.Add(group);
 		}
		//-------------------------
	}
}
