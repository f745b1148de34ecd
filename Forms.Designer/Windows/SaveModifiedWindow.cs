/*
 * Lists modified project items as an indented tree and records whether the user chose to save them
 * (Yes), discard them (No) or cancel. Callers add items with AddModifiedItem before showing; on
 * load the tree text is built, nesting each item under its nearest collected ancestor. Result, not
 * DialogResult, carries the choice: Yes and Cancel both set DialogResult true, No only closes, and
 * closing any other way counts as Cancel. The constructor copies title and icon from
 * App.CurrentMainWindow.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

using Calrerix.Studio.Properties;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Project;

namespace Calrerix.Studio.Windows
{
	public class SaveModifiedWindow : Window, IComponentConnector
	{
		private List<ProjectItemBase> _modifiedFiles;
		/// <summary>
		/// Starts as None; Window_Closing turns that into Cancel.
		/// </summary>
		private MessageBoxResult _result;

		public SaveModifiedWindow()
		{
			this.InitializeComponent();
			
			Title = App.CurrentMainWindow.Title;
			Icon = App.CurrentMainWindow.Icon;
			_modifiedFiles = new List<ProjectItemBase>();
		}

		public SaveModifiedWindow(Window owner)
			: this()
		{
			Owner = owner;
		}

		public MessageBoxResult Result
		{
			get { return _result; }
		}

		/// <summary>
		/// Duplicates are ignored; for a newly added item, linked children whose editor reports
		/// modifications are added recursively.
		/// </summary>
		public void AddModifiedItem(ProjectItemBase item)
		{
			if (item == null)
				throw new ArgumentNullException(@"item");

			if (_modifiedFiles.Contains(item) == false)
			{
				_modifiedFiles.Add(item);

				foreach (ProjectItemBase treeItem in item.ChildItems)
				{
					if ((treeItem is ProjectItemLinked) && (treeItem.Editor != null) && treeItem.Editor.IsModified)
					{
						AddModifiedItem(treeItem);
					}
				}
			}
		}

		/// <summary>
		/// Collects the items whose nearest listed ancestor is parentItem (null for the top level),
		/// sorts them, and writes each followed by its own subtree one level deeper; a blank line
		/// separates top-level entries.
		/// </summary>
		private void BuildModifiedItemsTree(ProjectItemBase parentItem, int level)
		{
			List<ProjectItemBase> sortedItems = new List<ProjectItemBase>();

			foreach (ProjectItemBase item in _modifiedFiles)
			{
				if (parentItem == GetParentItem(item))
				{
					sortedItems.Add(item);
				}
			}

			// Items in the same folder sort by name, ignoring case; an item with no folder part
			// sorts after those with one; otherwise folder paths compare case-insensitively. So
			// "F\b" comes before "a".
			sortedItems.Sort(
				(i1, i2) =>
				{
					string folderPath1 = Path.GetDirectoryName(GetItemFolderPath(i1));
					string folderPath2 = Path.GetDirectoryName(GetItemFolderPath(i2));

					if (string.Compare(folderPath1, folderPath2, true) == 0)
					{
						return string.Compare(i1.Name, i2.Name, true);
					}
					else if (string.IsNullOrEmpty(folderPath1))
					{
						return 1;
					}
					else if (string.IsNullOrEmpty(folderPath2))
					{
						return -1;
					}

					return string.Compare(folderPath1, folderPath2, true);
				}
			);

			foreach (ProjectItemBase item in sortedItems)
			{
				AppendModifiedLine(GetItemFolderPath(item), level);

				BuildModifiedItemsTree(item, level + 1);

				if (level == 0)
				{
					txtModifiedTree.AppendText(Environment.NewLine);
				}
			}
		}

		/// <summary>
		/// Skips ancestors that are not in the list, so a modified file under an unlisted folder
		/// nests under the next listed ancestor, or under null.
		/// </summary>
		private ProjectItemBase GetParentItem(ProjectItemBase item)
		{
			do
			{
				item = item.ParentItem;
			}
			while ((item != null) && !_modifiedFiles.Contains(item));

			return item;
		}

		private void AppendModifiedLine(string text, int level)
		{
			if (level > 0)
			{
				// Indents four spaces per level: level 2 gives eight.
				txtModifiedTree.AppendText("".PadRight(level * 4, ' '));
			}

			txtModifiedTree.AppendText(text);
			txtModifiedTree.AppendText(Environment.NewLine);
		}

		/// <summary>
		/// Prefixes the name with enclosing folder names, stopping at a folder without a parent or
		/// at a non-folder parent. An item b in folder F directly under the root folder gives
		/// "F\b", using the platform separator. An item whose editor exists but is unmodified is
		/// wrapped as "( name )".
		/// </summary>
		private static string GetItemFolderPath(ProjectItemBase item)
		{
			StringBuilder sb = new StringBuilder();

			ProjectItemFolder parentFolder = item.ParentItem as ProjectItemFolder;

			sb.Append(item.Name);

			while ((parentFolder != null) && (parentFolder.ParentItem != null))
			{
				sb.Insert(0, Path.DirectorySeparatorChar);

				sb.Insert(0, parentFolder.Name);

				parentFolder = parentFolder.ParentItem as ProjectItemFolder;
			}

			if ((item.Editor != null) && !item.Editor.IsModified)
				return string.Format(@"( {0} )", sb);

			return sb.ToString();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			BuildModifiedItemsTree(null, 0);
		}

		#region Control Events

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			_result = MessageBoxResult.Yes;
			DialogResult = true;
		}

		private void btnNo_Click(object sender, RoutedEventArgs e)
		{
			_result = MessageBoxResult.No;
			Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			_result = MessageBoxResult.Cancel;
			DialogResult = true;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (_result == MessageBoxResult.None)
				_result = MessageBoxResult.Cancel;
		}

		#endregion Control Events

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri resourceLocator = new Uri("/Forms.Designer;component/windows/savemodifiedwindow.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					((SaveModifiedWindow)target).Loaded += new RoutedEventHandler(this.Window_Loaded);
					((SaveModifiedWindow)target).Closing += new CancelEventHandler(this.Window_Closing);
					return;

				case 2:
					this.txtModifiedTree = (TextBox)target;
					return;

				case 3:
					this.btnYes = (Button)target;
					this.btnYes.Click += new RoutedEventHandler(this.btnOK_Click);
					return;

				case 4:
					this.btnNo = (Button)target;
					this.btnNo.Click += new RoutedEventHandler(this.btnNo_Click);
					return;

				case 5:
					this.btnCancel = (Button)target;
					this.btnCancel.Click += new RoutedEventHandler(this.btnCancel_Click);
					return;
			}
			this._contentLoaded = true;
		}

		internal TextBox txtModifiedTree;
		internal Button btnYes;
		internal Button btnNo;
		internal Button btnCancel;
		private bool _contentLoaded;
	}
}
