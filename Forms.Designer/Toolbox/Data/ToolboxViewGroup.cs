/*
 * Holds a named, optionally described set of toolbox items in an observable collection for the
 * toolbox view. Item arrays and a ToolboxGroup's items are copied into a new collection, while a
 * passed collection is kept as given.
 */
using System;
using System.Collections.ObjectModel;
using Calrerix.Studio.Core.Toolbox;

namespace Calrerix.Studio.Toolbox.Data
{
	//--------------------------
	class ToolboxViewGroup
	{
		ObservableCollection<ToolboxItem>	_Items;
		string _Name;
		string _Description;
		//--------------------------

		public ToolboxViewGroup(string name)
		{
			_Items = new ObservableCollection<ToolboxItem>();
			_Name = name;
		}
		
		public ToolboxViewGroup(string name, ObservableCollection<ToolboxItem> items)
		{
			_Items = items;
			_Name = name;
		}

		public ToolboxViewGroup(ToolboxGroup group)
		{
			if (group != null)
			{
				CollectItems(group.Items);
				_Name = group.Name;
				_Description = group.Description;
			}
		}

		public ToolboxViewGroup(string name, ToolboxItem[] items)
		{
			CollectItems(items);
			_Name = name;
		}
		//--------------------------

		public ObservableCollection<ToolboxItem> Items
		{
			// Creates an empty collection on first read when construction left none, such as for a
			// null group or a null item array, so this never returns null.
			get { if (_Items == null) _Items = new ObservableCollection<ToolboxItem>(); return _Items; }
		}
		//--------------------------

		public String Name
		{
			get { return _Name; }
		}
		//--------------------------

		public String Description
		{
			get { return _Description; }
			set { _Description = value; }
		}
		//--------------------------

		void CollectItems(ToolboxItem[] items)
		{
			if (items != null)
			{
				if (_Items != null)
					_Items.Clear();
				
				_Items = new ObservableCollection<ToolboxItem>();
				foreach (ToolboxItem item in items)
					_Items.Add(item);
			}
		}
	}
}
