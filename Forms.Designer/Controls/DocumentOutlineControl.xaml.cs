using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Debugging;
using Calrerix.Studio.Outlining;


namespace Calrerix.Studio.Controls
{
	/// <summary>
	/// Interaction logic for DocumentOutlineControl.xaml
	/// </summary>
	public partial class DocumentOutlineControl : UserControl, IOutlineListener
	{
		#region Properties

			/// <summary>
			/// Gets or sets the root item of the outline tree.
			/// </summary>
			/// <value>
			/// The root item.
			/// </value>
			public OutlineItem RootItem
			{
				get => _root;
				private set
				{
					_root = value;
					var isAvailable = _root != null;
					btnHideAll.IsEnabled = isAvailable;
					btnShowAll.IsEnabled = isAvailable;
				}
			}

			/// <summary>
			/// Gets or sets the Source of the Outline Control.
			/// </summary>
			/// <value>The source.</value>
			public object Source
			{
				get => _source;
				set
				{
					if (value == null)
					{
						_source?.RegisterOutlineListener(null);
						_source = null;
						ClearTree(false);
					}
					else if (value is IOutlineSource outlineSource)
					{
						_source?.RegisterOutlineListener(null);
						_source = outlineSource;
						BuildTree();
						_source.RegisterOutlineListener(this);
					}
					else
					{
						_source?.RegisterOutlineListener(null);
						_source = null;
						ClearTree(null);
					}
				}
			}

			/// <summary>
			/// Gets the selected <see cref="OutlineItem"/>.
			/// </summary>
			/// <value>The selected item.</value>
			public OutlineItem SelectedItem => theTree?.SelectedItem as OutlineItem;
		#endregion

		#region Fields

			// Fields
			private OutlineItem _root = null;
			private OutlineItem _searchStartItem = null;
			private OutlineItem _lastFoundItem = null;
			private IOutlineSource _source;
			// Cache used when receiving changes made to the outline tree.
			private readonly ConcurrentDictionary<FrameworkElement, OutlineItem> _cacheBranches;
			private DispatcherOperation _pumpOp = null;
			private readonly ConcurrentQueue<OutlineActionInfo> _actionQ;

		#endregion

		#region Commands

			/// <summary>
			/// RelayCommand encapsulating ShowAll noun of the Outline tree.
			/// </summary>
			public static RoutedCommand ShowAll = new RoutedCommand("ShowAll", typeof(DocumentOutlineControl));

			/// <summary>
			/// RelayCommand encapsulating HideAll noun of the Outline tree.
			/// </summary>
			public static RoutedCommand HideAll = new RoutedCommand("HideAll", typeof(DocumentOutlineControl));

			/// <summary>
			/// RelayCommand encapsulating Show noun of the Outline tree.
			/// </summary>
			public static RoutedCommand Show = new RoutedCommand("Show", typeof(DocumentOutlineControl));

			/// <summary>
			/// RelayCommand encapsulating Hide noun of the Outline tree.
			/// </summary>
			public static RoutedCommand Hide = new RoutedCommand("Hide", typeof(DocumentOutlineControl));

		#endregion

		#region Construction and Initialization

			/// <summary>
			/// Static constructor.
			/// </summary>
			static DocumentOutlineControl()
			{
				System.Windows.Threading.Dispatcher.CurrentDispatcher
					.BeginInvoke(
						(Action)(() =>
						{
							LoadOutlineImagePng("outlineForm-root", "doForm");
							LoadOutlineImagePng("outlineControl-Canvas", "doCanvas");
							LoadOutlineImagePng("outlineControl-DIV", "doDiv");
							LoadOutlineImagePng("outlineControl-HtmlTag", "doHtmlTag");
							LoadOutlineImagePng("outlineControl-UnknPanel", "doPanel");
							LoadOutlineImagePng("outlineControl-Button", "doButton");
							LoadOutlineImagePng("outlineControl-CheckBox", "doCheckBox");
							LoadOutlineImagePng("outlineControl-ComboBox", "doComboBox");
							LoadOutlineImagePng("outlineControl-DataGrid", "doDataGrid");
							LoadOutlineImagePng("outlineControl-DatePicker", "doDatePicker");
							LoadOutlineImagePng("outlineControl-Image", "doImage");
							LoadOutlineImagePng("outlineControl-ListBox", "doListBox");
							LoadOutlineImagePng("outlineControl-MaskedBox", "doMaskedTextBox");
							LoadOutlineImagePng("outlineControl-RadioButton", "doRadioButton");
							LoadOutlineImagePng("outlineControl-RadioGroup", "doRadioGroup");
							LoadOutlineImagePng("outlineControl-Rectangle", "doRectangle");
							LoadOutlineImagePng("outlineControl-TabControl", "doTabs");
							LoadOutlineImagePng("outlineControl-TextBlock", "doTextBlock");
							LoadOutlineImagePng("outlineControl-TextBorder", "doTextBorder");
							LoadOutlineImagePng("outlineControl-TextBox", "doTextBox");
							LoadOutlineImagePng("outlineControl-Attachs", "doAttach");
							LoadOutlineImagePng("outlineControl-RepeatSec", "doRepeat");
							LoadOutlineImagePng("outlineControl-UnknControl", "doControl");
							LoadOutlineImagePng("outlineControl-Show", "Show");
							LoadOutlineImagePng("outlineControl-Hide", "Hide");
						}),
						DispatcherPriority.ContextIdle,
						null);
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="DocumentOutlineControl"/> class.
			/// </summary>
			public DocumentOutlineControl()
			{
				InitializeComponent();

				_cacheBranches = new ConcurrentDictionary<FrameworkElement, OutlineItem>();
				_actionQ = new ConcurrentQueue<OutlineActionInfo>();

				searchBox.Previous += SearchBox_Previous;
				searchBox.Next += SearchBox_Next;
				searchBox.Closed += SearchBox_Closed;
			}

		#endregion

		#region Methods

			/// <summary>
			/// Clears the tree and reset buttons.
			/// </summary>
			/// <param name="notSupported">If true, shows the Not Supported message, otherwise shows the no Items message</param>
			public void ClearTree(bool? notSupported)
			{
				RootItem = null;
				_cacheBranches?.Clear();
				if (!Dispatcher.HasShutdownStarted)
				{
					theTree.ItemsSource = null;
					if (notSupported == true)
					{
						borderText.Visibility = Visibility.Visible;
						txtNoItems.Visibility = Visibility.Collapsed;
						txtNoSupport.Visibility = Visibility.Visible;
						theTree.Visibility = Visibility.Collapsed;
					}
					else if (notSupported == false)
					{
						borderText.Visibility = Visibility.Visible;
						txtNoItems.Visibility = Visibility.Visible;
						txtNoSupport.Visibility = Visibility.Collapsed;
						theTree.Visibility = Visibility.Collapsed;
					}
					else
					{
						borderText.Visibility = Visibility.Collapsed;
						txtNoItems.Visibility = Visibility.Collapsed;
						txtNoSupport.Visibility = Visibility.Collapsed;
						theTree.Visibility = Visibility.Visible;
					}

					ToggleShowAllButton(true);
				}
				_searchStartItem = null;
				_lastFoundItem = null;
				if (searchBox.Visibility == Visibility.Visible)
					searchBox.Close();
			}

			/// <summary>
			/// Focuses the tree view.
			/// </summary>
			public void FocusTree()
			{
				// If the reference to the tree in not null.
				if (theTree != null)
				{
					theTree.Focus();
					Keyboard.Focus(theTree);
				}
			}

			/// <summary>
			/// Reports an asynchronous insertion of an element to the outline.
			/// </summary>
			/// <param name="parent">The parent panel into which the element is inserted., or null when inserting into the root of the tree.</param>
			/// <param name="info">The insertion details.</param>
			public void ReportAdd(FrameworkElement parent, OutlineSourceInfo info)
			{
				DebugWindow.WriteLine($"Register action: ADD (Parent='{parent?.Name}'; Index={info.Index}; Child='{info.Element?.Name ?? info.Name}')");
				_actionQ.Enqueue(OutlineActionInfo.CreateAdd(parent, info));
				StartActionQueuePump();
			}

			/// <summary>
			/// Reports an asynchronous element removal from the Native panel
			/// </summary>
			/// <param name="parent">The parent panel from which the element is removed., or null when removing to the root of the tree.</param>
			/// <param name="index">The index into which the element was moved.</param>
			public void ReportRemove(FrameworkElement parent, int index)
			{
				DebugWindow.WriteLine($"Register action: REMOVE (Parent='{parent?.Name}'; Index={index})");
				_actionQ.Enqueue(OutlineActionInfo.CreateRemove(parent, index));
				StartActionQueuePump();
			}

			/// <summary>
			/// Reports an asynchronous move of an element in the outline.
			/// </summary>
			/// <param name="oldParent">The parent panel from which the element is moved., or null when inserting into the root of the tree.</param>
			/// <param name="oldIndex">The index from which the element was moved.</param>
			/// <param name="newParent">The parent panel into which the element is inserted., or null when inserting into the root of the tree.</param>
			/// <param name="newIndex">The index into which the element was moved.</param>
			public void ReportMove(Panel oldParent, int oldIndex, Panel newParent, int newIndex)
			{
				_actionQ.Enqueue(OutlineActionInfo.CreateMove(oldParent, oldIndex, newParent, newIndex));
				StartActionQueuePump();
			}

			/// <summary>
			/// Reports a name change in the outline tree items.
			/// </summary>
			/// <param name="index">The root index of the item that changed.</param>
			/// <param name="newName">The new name of the changed outline item.</param>
			public void ReportBranchNameChange(int index, string newName)
			{
				DebugWindow.WriteLine($"Register action: RENAME (Index={index}; NewName='{newName}')");
				_actionQ.Enqueue(OutlineActionInfo.CreateRename(index, newName));
				StartActionQueuePump();
			}

			/// <summary>
			/// Asks the source to rebuild all its Outline tree.
			/// </summary>
			public void ReportReset()
			{
				BuildTree();
			}

			/// <summary>
			/// Start the action queue pump.
			/// </summary>
			private void StartActionQueuePump()
			{
				if (_pumpOp == null)
				{
					_pumpOp = Dispatcher.BeginInvoke(
						(Action)(() =>
						{
							while (_actionQ.TryDequeue(out var info))
							{
								switch (info.Action)
								{
									case OutlineAction.Add:
										DoReportedAdd(info.Parent, info.AddInfo);
										break;
									case OutlineAction.Remove:
										DoReportedRemove(info.Parent, info.Index);
										break;
									case OutlineAction.Move:
										DoReportedMove(info.MoveInfo.OldParent, info.MoveInfo.OldIndex, info.MoveInfo.NewParent, info.MoveInfo.NewIndex);
										break;
									case OutlineAction.Rename:
										DoReportedRename(info.Index, info.NewName);
										break;
									case OutlineAction.Reset:
										BuildTree();
										break;
								}
							}
							_pumpOp = null;
						}),
						DispatcherPriority.ContextIdle);
				}
			}

			/// <summary>
			/// Stops the action queue pump.
			/// </summary>
			private void StopActionQueuePump()
			{
				if (_pumpOp != null)
				{
					_pumpOp.Abort();
					_pumpOp = null;
					while (_actionQ.TryDequeue(out var _))
						;
				}
			}

			/// <summary>
			/// Does a reported element insertion from the native panel.
			/// </summary>
			/// <param name="parent">The parent panel into which the element is inserted., or null when inserting into the root of the tree.</param>
			/// <param name="info">The source element added details.</param>
			private void DoReportedAdd(FrameworkElement parent, OutlineSourceInfo info)
			{
				DebugWindow.WriteLine("Action: ADD (Start)");
				OutlineItem parentBranch;
				if (parent == null)
				{
					parentBranch = _root;
				}
				else if (!_cacheBranches.TryGetValue(parent, out parentBranch))
				{
					return;
				}

				// Show the shape Icon on a Panel other than the root (of course ignoring the DesignControlsContainer).
				var showShapeIcon = parent != null && !(parent is IDesignControlsContainer);
				var outlineItem = new OutlineItem(info.Element, parentBranch, info.Name, info.Panel, showShapeIcon);
				if (info.Index < 0)
					parentBranch.Children.Add(outlineItem); // At of End
				else
					parentBranch.Children.Insert(info.Index, outlineItem);

				DebugWindow.WriteLine($"Action: ADD (Parent='{parent?.Name}'; Index={info.Index}; Child='{info.Element?.Name ?? info.Name}'; Children={parentBranch?.Children.Count ?? 0})");

				CacheBranch(outlineItem);

				DebugWindow.WriteLine("Action: ADD (End)");
			}

			/// <summary>
			/// Does a reported element removal from the native panel
			/// </summary>
			/// <param name="parent">The parent panel from which the element is removed., or null when removing to the root of the tree.</param>
			/// <param name="index">Index of the removed element.</param>
			private void DoReportedRemove(FrameworkElement parent, int index)
			{
				DebugWindow.WriteLine("Action: REMOVE (Start)");
				OutlineItem parentBranch;
				if (parent == null)
				{
					parentBranch = _root;
				}
				else if (!_cacheBranches.TryGetValue(parent, out parentBranch))
				{
					return;
				}
				DebugWindow.WriteLine($"Action: REMOVE (Parent='{parent?.Name}'; Index={index}; Children={parentBranch?.Children.Count ?? 0})");

				var outlineItem = parentBranch.Children[index];
				parentBranch.Children.RemoveAt(index);
				CacheCleanup(outlineItem);

				DebugWindow.WriteLine("Action: REMOVE (End)");
			}

			/// <summary>
			/// Does a reported element move from the native panel
			/// </summary>
			/// <param name="oldParent">The parent panel from which the element is moved., or null when inserting into the root of the tree.</param>
			/// <param name="oldIndex">The index from which the element was moved.</param>
			/// <param name="newParent">The parent panel into which the element is inserted., or null when inserting into the root of the tree.</param>
			/// <param name="newIndex">The index into which the element was moved.</param>
			private void DoReportedMove(Panel oldParent, int oldIndex, Panel newParent, int newIndex)
			{
				if (newParent == null)
					newParent = oldParent;

				OutlineItem oldBranch;
				if (oldParent == null)
				{
					oldBranch = _root;
				}
				else if (!_cacheBranches.TryGetValue(oldParent, out oldBranch))
				{
					return;
				}

				OutlineItem newBranch;
				if (newParent == null)
				{
					newBranch = _root;
				}
				else if (!_cacheBranches.TryGetValue(newParent, out newBranch))
				{
					return;
				}

				var outlineItem = oldBranch.Children[oldIndex];
				oldBranch.Children.RemoveAt(oldIndex);
				if (newIndex <= -1)
					newBranch.Children.Add(outlineItem);
				else
					newBranch.Children.Insert(newIndex, outlineItem);
			}

			/// <summary>
			/// Does a reported name change in the outline tree items.
			/// </summary>
			/// <param name="index">The root index of the item that changed.</param>
			/// <param name="newName">The new name of the changed outline item.</param>
			private void DoReportedRename(int index, string newName)
			{
				if (_root != null && _root.Children != null && index >= 0 && index < _root.Children.Count)
				{
					_root.Children[index].Name = newName;
				}
			}

			/// <summary>
			/// Handles the items activated.
			/// </summary>
			/// <param name="item">The item.</param>
			protected virtual void OnItemActivated(OutlineItem item)
			{
				if (item != null && item.Parent != null && _source != null && item.ElementIsVisible)
				{
					var currentItem = item;
					while (currentItem.Parent.Parent != null)
						currentItem = currentItem.Parent;

					var index = currentItem.Parent.Children.IndexOf(currentItem);
					_source.OutlineFocusControl(index, item.ParentElement as Panel, item.Element);
				}
			}

		#endregion

		#region Event Handlers

			/// <summary>
			/// Overrides the stock OnPreviewKeyDown to activate the selected item on Return and
			/// to close the search box on Escape.
			/// </summary>
			/// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
			protected override void OnPreviewKeyDown(KeyEventArgs e)
			{
				if (e.Key == Key.Return || e.Key == Key.Return)
				{
					if (!searchBox.IsKeyboardFocusWithin && theTree.SelectedItem != null)
					{
						OnItemActivated(theTree.SelectedItem as OutlineItem);
						e.Handled = true;
					}
				}
				else if (e.Key == Key.Escape)
				{
					if (searchBox.IsVisible)
					{
						searchBox.Close();
						e.Handled = true;
					}
				}

				base.OnPreviewKeyDown(e);
			}

			/// <summary>
			/// Builds the Outline tree if the source has changed (or is set for the first time).
			/// </summary>
			private void BuildTree()
			{
				// Don't try building a tree before source is available.
				if (_source == null)
					return;

				StopActionQueuePump();

				_pumpOp = Dispatcher.BeginInvoke(
					(Action)(async () =>
					{
						DebugWindow.WriteLine("Build Outline tree Start");
						if (_source is FrameworkElement sourceElement)
						{
							await WaitForLoaded(sourceElement);
						}
						if (_source == null)
						{
							DebugWindow.WriteLine("Build Outline tree - Source has been reset!");
							return;
						}

						OutlineItem root = null;
						try
						{
							if (!(_source is DispatcherObject dobj))
							{
								ClearTree(true);
								_pumpOp = null;
								return;
							}

							// The tree is built from the source as it is now, so the changes it reported
							// while the build waited are in it already.
							while (_actionQ.TryDequeue(out var _))
								;
							dobj.Dispatcher.Invoke(() =>
							{
								root = OutlineItem.CreateRoot(_source);
							});
							ClearTree(null);
							RootItem = root;

							DebugWindow.WriteLine("Setting Outline tree source Start");

							Dispatcher.BeginInvoke(
								(Action)(() =>
								{
									// Create the tree...
									theTree.ItemsSource = new[] { root };
									var hideAll = EvaluateItemsVisibility(root.Children);
									ToggleShowAllButton(hideAll);
								}),
							DispatcherPriority.ContextIdle);

							CacheBranch(root);
						}
						catch (TaskCanceledException)
						{
							// Someone must have canceled the current task while waiting
							// for the source to complete. Don't worry about it.
						}
						_pumpOp = null;
					}),
				DispatcherPriority.ContextIdle);
			}

			/// <summary>
			/// Stores a branch into the cache.
			/// </summary>
			/// <param name="branch">The branch to cache.</param>
			private void CacheBranch(OutlineItem branch)
			{
				if (branch.Element != null)
				{
					if (branch.Element is Panel || branch.Element is IDesignControlsContainer)
					{
						_cacheBranches[branch.Element] = branch;
						DebugWindow.WriteLine("\tOutline: Cached branch '"+branch.Name+"'");
					}
				}
				else if (branch.ParentElement != null)
				{
					_cacheBranches[branch.ParentElement] = branch;
					DebugWindow.WriteLine("\tOutline: Cached branch '" + branch.Name + "'");
				}
				if(branch.Children != null) 
				{
					foreach (var child in branch.Children)
					{
						if (child.Children != null)
							CacheBranch(child);
					}
				}

			}

			/// <summary>
			/// Evaluates the items visibility.
			/// </summary>
			/// <param name="items">The items.</param>
			/// <returns>True if has to show, false otherwise.</returns>
			private bool EvaluateItemsVisibility(IEnumerable<OutlineItem> items)
			{
				foreach (var item in items)
				{
					if (item.CanHide && item.ElementIsVisible)
					{
						// Found a visible item...
						return true;
					}

					if (item.Children != null && item.Children.Count > 0)
					{
						if (EvaluateItemsVisibility(item.Children))
						{
							// Found a visible child, no need to evaluate the rest...
							return true;
						}
					}
				}
				// No visible items found...
				return false;
			}

			/// <summary>
			/// Removes a removed branch from the cache.
			/// </summary>
			/// <param name="branch">The removed branch.</param>
			private void CacheCleanup(OutlineItem branch)
			{
				if (branch.Element == null)
				{
					if (_cacheBranches.TryRemove(branch.ParentElement, out var _))
					{
						DebugWindow.WriteLine("\tOutline: '" + branch.Name + "' removed from branch cache...");
					}
				}
				else if (_cacheBranches.TryRemove(branch.Element, out var _))
				{
					DebugWindow.WriteLine("\tOutline: '" + branch.Name + "' removed from branch cache...");
				}

				foreach (var item in branch.Children)
				{
					CacheCleanup(item);
				}
			}

			/// <summary>
			/// Finds the next text.
			/// </summary>
			public void FindNextText()
			{
				FindText(true);
			}

			/// <summary>
			/// Finds the prev text.
			/// </summary>
			public void FindPrevText()
			{
				FindText(false);
			}

			/// <summary>
			/// Finds the text.
			/// </summary>
			/// <param name="next">if set to <c>true</c> [next].</param>
			private void FindText(bool next)
			{
				if (_root != null && _root.Children != null && searchBox.HasText)
				{
					var startItem = theTree.SelectedItem as OutlineItem ?? _root;
					_searchStartItem = startItem;
					if (startItem != null)
					{
						if (startItem == _lastFoundItem)
						{
							startItem = GetFollowingNode(startItem, next);
						}

						searchBox.IsInvalid = !FindText(startItem, searchBox.Text.ToLower(), next);
					}
				}
			}

			/// <summary>
			/// Finds the text.
			/// </summary>
			/// <param name="rootItem">The root item.</param>
			/// <param name="textToFind">The text to find.</param>
			/// <param name="next">if set to <c>true</c> [next].</param>
			private bool FindText(OutlineItem rootItem, string textToFind, bool next)
			{
				do
				{
					if (rootItem == null)
					{
						if (_searchStartItem == _root)
						{
							return false;
						}
						rootItem = _root;
					}

					if (rootItem.Name.ToLower().Contains(textToFind))
					{
						_lastFoundItem = rootItem;

						theTree.DeselectAll();
						var container = theTree.FindItemContainer(theTree, rootItem);
						if (container != null)
						{
							container.BringIntoView();
							container.IsSelected = true;
							OnItemActivated(rootItem);
						}

						return true;
					}

					rootItem = GetFollowingNode(rootItem, next);
				}
				while (rootItem != _searchStartItem);

				return false;
			}

			/// <summary>
			/// GetFollowingNode
			/// </summary>
			/// <param name="item">source outline item</param>
			/// <param name="findDown">setting of true will navigate down or right</param>
			/// <returns></returns>
			private OutlineItem GetFollowingNode(OutlineItem item, bool findDown)
			{
				if (findDown)
				{
					if (item.Children != null && item.Children.Count > 0)
					{
						return item.Children[0];
					}

					if (item.Parent != null)
					{
						return FindNextSiblingNode(item);
					}
				}
				else
				{
					if (item.Parent == null)
					{
						return FindLastItem();
					}

					return FindPrevSiblingNode(item);
				}

				return null;
			}

			/// <summary>
			/// FindNextSiblingNode
			/// </summary>
			/// <param name="item">item to search</param>
			/// <returns></returns>
			private OutlineItem FindNextSiblingNode(OutlineItem item)
			{
				var targetParent = item?.Parent;
				do
				{
					var targetIndex = targetParent.Children.IndexOf(item);
					if (targetIndex + 1 < targetParent.Children.Count)
					{
						return targetParent.Children[targetIndex + 1];
					}
					item = targetParent;
					targetParent = item.Parent;
				}
				while (targetParent != null);

				return null;
			}

			/// <summary>
			/// FindPrevSiblingNode
			/// </summary>
			/// <param name="item">item to search</param>
			/// <returns></returns>
			private OutlineItem FindPrevSiblingNode(OutlineItem item)
			{
				var targetParent = item?.Parent;
				do
				{
					var targetIndex = targetParent.Children.IndexOf(item);
					if (targetIndex > 0)
					{
						item = targetParent.Children[targetIndex - 1];
						if (item.Children == null || item.Children.Count == 0)
						{
							return item;
						}

						return FindLastItem(item);
					}

					if (targetParent != null)
					{
						return targetParent;
					}
				}
				while (targetParent != null);

				return FindLastItem();
			}

			/// <summary>
			/// FindLastItem
			/// </summary>
			/// <param name="itemStart"></param>
			/// <returns></returns>
			private OutlineItem FindLastItem(OutlineItem itemStart = null)
			{
				var item = itemStart ?? _root;
				while (item != null && item.Children != null && item.Children.Count > 0)
				{
					item = item.Children[item.Children.Count - 1];
				}

				return item;
			}

			/// <summary>
			/// Waits for the WPF element to be fully loaded.
			/// </summary>
			/// <param name="element">The element.</param>
			private async Task WaitForLoaded(FrameworkElement element)
			{
				var isLoaded = false;
				if (!isLoaded)
				{
					// Busy waiting until IsLoaded turns true...
					while (!isLoaded)
					{
						isLoaded = element.Dispatcher.Invoke(() => element.IsLoaded, DispatcherPriority.ContextIdle);
						if (!isLoaded)
							await Task.Delay(5);
					}
				}
			}

			/// <summary>
			/// Shows all elements.
			/// </summary>
			/// <param name="show">if set to <c>true</c> [show].</param>
			private void ShowAllElements(bool show)
			{
				foreach (var branch in _root.Children)
				{
					ShowAllElements(branch.Children, show);
				}
				ToggleShowAllButton(show);
			}

			/// <summary>
			/// Shows all elements.
			/// </summary>
			/// <param name="items">The items.</param>
			/// <param name="show">if set to <c>true</c> [show].</param>
			private void ShowAllElements(IEnumerable<OutlineItem> items, bool show)
			{
				if (items != null)
				{
					foreach (var item in items)
					{
						if (item.Element != null)
						{
							_source.OutlineHideControl(item.Element, show);
							item.ElementIsVisible = show;
							ShowAllElements(item.Children, show);
						}
					}
				}
			}

			/// <summary>
			/// Shows the element.
			/// </summary>
			/// <param name="outlineItem">The outline item.</param>
			/// <param name="show">if set to <c>true</c> [show].</param>
			private void ShowElement(OutlineItem outlineItem, bool show)
			{
				_source.OutlineHideControl(outlineItem.Element, show);
				outlineItem.ElementIsVisible = show;
				if (outlineItem.Children != null)
				{
					foreach (var item in outlineItem.Children)
					{
						ShowElement(item, show);
					}
				}

				ToggleShowAllButton(show || EvaluateItemsVisibility(_root.Children));
			}

			/// <summary>
			/// Toggles the show all buttons visibility.
			/// </summary>
			/// <param name="show">if set to <c>true</c> [show].</param>
			private void ToggleShowAllButton(bool show)
			{
				if (show)
				{
					btnShowAll.Visibility = Visibility.Visible;
					btnHideAll.Visibility = Visibility.Collapsed;
				}
				else
				{
					btnShowAll.Visibility = Visibility.Collapsed;
					btnHideAll.Visibility = Visibility.Visible;
				}
			}

			/// <summary>
			/// Loads the outline image.
			/// </summary>
			/// <param name="imgKey">The image key.</param>
			/// <param name="fileName">The file name.</param>
			private static void LoadOutlineImagePng(string imgKey, string fileName)
			{
				const string link = "/Controls/Images/Outline/"; //  For some reason it can't find the path from "typeof(DocumentOutlineControl)" object...
				try
				{
					ImageCache.Load($"{link}{fileName}.png", imgKey);
				}
				catch
				{
					throw;
				}
			}

			/// <summary>
			/// Handles the PreviewMouseLeftButtonDown event of the treeItem_Header control.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
			private void treeItemHeader_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
			{
				if (e.ClickCount == 2)
				{
					var originalSource = e.OriginalSource as Adospace.AvalonDock.GreyableImage;
					if (originalSource?.Parent is Button) return;
					var outlineItem = (e.Source as FrameworkElement)?.DataContext as OutlineItem;
					OnItemActivated(outlineItem);
					e.Handled = true;
				}
			}

			/// <summary>
			/// Handles the Executed event of the HideAll command.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
			private void HideAll_Executed(object sender, ExecutedRoutedEventArgs e)
			{
				ShowAllElements(false);
				e.Handled = true;
			}

			/// <summary>
			/// Handles the Executed event of the ShowAll command.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
			private void ShowAll_Executed(object sender, ExecutedRoutedEventArgs e)
			{
				ShowAllElements(true);
				e.Handled = true;
			}

			/// <summary>
			/// Handles the Executed event of the ShowHide command.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
			private void ShowHide_Executed(object sender, ExecutedRoutedEventArgs e)
			{
				if (e.OriginalSource is FrameworkElement element)
				{
					if (element.DataContext is OutlineItem outlineItem)
					{
						ShowElement(outlineItem, e.Command == Show);
					}
				}
				e.Handled = true;
			}

			private void theTree_Loaded(object sender, RoutedEventArgs e)
			{

			}

			/// <summary>
			/// Handles the Executed event of the Find command.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
			private void Find_Executed(object sender, ExecutedRoutedEventArgs e)
			{
				searchBox.Open();
				e.Handled = true;
			}

		/// <summary>
		/// Handles the Executed event of the FindNext command.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void FindNext_Executed(object sender, ExecutedRoutedEventArgs e)
			{
				FindNextText();
				e.Handled = true;
			}

			/// <summary>
			/// Handles the Executed event of the FindPrev command.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
			private void FindPrev_Executed(object sender, ExecutedRoutedEventArgs e)
			{
				FindPrevText();
				e.Handled = true;
			}

			private void DocumentRootAction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = _root != null && _root.Children != null && _root.Children.Count > 0;
				e.Handled = true;
			}

			#region SearchBox Handlers

			/// <summary>
			/// Handles the Previous event of the SearchBox control.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
			private void SearchBox_Previous(object sender, RoutedEventArgs e)
			{
				FindPrevText();
			}

			/// <summary>
			/// Handles the Next event of the SearchBox control.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
			private void SearchBox_Next(object sender, RoutedEventArgs e)
			{
				FindNextText();
			}

			/// <summary>
			/// Handles the Closed event of the SearchBox control.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
			private void SearchBox_Closed(object sender, RoutedEventArgs e)
			{
				theTree.Focus();
			}

			#endregion

			#endregion
	}
}
