/*
 * Base class for designer services; derived classes supply selection, focus and adorner lookup
 * through the abstract members. Hide collapses an element, removes its selection adorner and
 * records both in a dictionary keyed by element. Show reads that record back to restore them, and
 * both walk child elements recursively. The class also renumbers form pages and reports the names
 * to an outline, writes imported translations into linked project files, and runs the dialogs that
 * pick libraries and their satellite files for upload.
 */
using Microsoft.Win32;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Project;
using Calrerix.XAML.Designer.Data;
using Calrerix.XAML.Designer.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Calrerix.XAML.Designer.Editors
{
	public abstract class CommonDesignerServices
	{
		/// <summary>
		/// Keeps what Hide took from one element, its adorner and its earlier visibility, so Show
		/// can restore both.
		/// </summary>
		internal class HideInfo
		{
			internal Adorner Adorner { get; }

			internal Visibility Visibility { get; }

			internal HideInfo(Adorner adorner, Visibility visibility)
			{
				Adorner = adorner;
				Visibility = visibility;
			}
		}

		internal class HideInfoEx : HideInfo
		{
			internal FrameworkElement Element { get; }

			internal HideInfoEx(FrameworkElement element, Adorner adorner, Visibility visibility)
				: base(adorner, visibility)
			{
				Element = element;
			}
		}

		/// <summary>
		/// Marks that ExtractCommonValue has seen no element yet, so a real null property value is
		/// not mistaken for an empty start.
		/// </summary>
		private class NoValue
		{
			public static NoValue Value = new NoValue("NoValue");

			private string Name { get; }

			private NoValue(string name = "")
			{
				Name = name;
			}

			public override bool Equals(object obj)
			{
				if (this != obj)
				{
					if (obj is NoValue noValue)
					{
						return noValue.Name == Name;
					}
					return false;
				}
				return true;
			}

			public override int GetHashCode()
			{
				object obj;
				int? num;
				if (Name == null)
				{
					num = null;
					obj = num;
				}
				else
				{
					num = Name.GetHashCode();
					obj = num + base.GetHashCode();
				}
				num = obj as int?;
				return num ?? 0;
			}

			public override string ToString()
			{
				return "NoValue(\"" + Name + ")\"";
			}
		}

		/// <summary>
		/// An element is present only between Hide and Show, so hiding it twice keeps the first
		/// saved visibility.
		/// </summary>
		private readonly Dictionary<FrameworkElement, HideInfo> _itemsHidden;

		protected FrameworkElement _focusItem;

		public FrameworkElement FocusedControl => _focusItem;

		public abstract IEnumerable<FrameworkElement> SelectedItems { get; }

		/// <summary>
		/// Builds a new array on each read, so later changes to the dictionary do not alter it.
		/// </summary>
		internal HideInfoEx[] HiddenElements => (from p in _itemsHidden
			select new HideInfoEx(p.Key, p.Value.Adorner, p.Value.Visibility)).ToArray();

		public CommonDesignerServices()
		{
			_itemsHidden = new Dictionary<FrameworkElement, HideInfo>();
		}

		/// <summary>
		/// Walks up through the parents given by VisualTreePart until lastParent or the top,
		/// returning true at the first selected ancestor; the start element itself is not tested,
		/// and IDesignerComponent elements return false at once.
		/// </summary>
		protected bool IsElementAnyParentSelected(FrameworkElement element, Panel lastParent)
		{
			if (element is IDesignerComponent)
			{
				return false;
			}
			while (true)
			{
				VisualTreePart visualTreePart = new VisualTreePart(element, lastParent);
				if (visualTreePart.Parent == null || visualTreePart.Parent == lastParent)
				{
					break;
				}
				if (IsElementSelected(visualTreePart.Parent))
				{
					return true;
				}
				element = visualTreePart.Parent;
			}
			return false;
		}

		/// <summary>
		/// Checks the templated parent of the source's visual parent, then one level further, for a
		/// ScrollBar; both must be FrameworkElement or the casts throw.
		/// </summary>
		protected bool IsScrollbarClick(MouseButtonEventArgs e)
		{
			FrameworkElement frameworkElement = (FrameworkElement)VisualTreeHelper.GetParent((FrameworkElement)e.OriginalSource);
			if (frameworkElement.TemplatedParent is ScrollBar)
			{
				return true;
			}
			if (!(frameworkElement.TemplatedParent is FrameworkElement frameworkElement2))
			{
				return false;
			}
			return frameworkElement2.TemplatedParent is ScrollBar;
		}

		/// <summary>
		/// The index is zero-based, so index 0 gives page1Decorator, matching the one-based names
		/// RenamePages gives.
		/// </summary>
		internal AdornerDecorator CreateAdornerDecorator(UIElement child, int index)
		{
			return new AdornerDecorator
			{
				Name = $"page{index + 1}Decorator",
				Child = child,
				Width = double.NaN,
				Height = double.NaN,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch
			};
		}

		/// <summary>
		/// Returns the value shared by all elements, null once two differ, or the NoValue sentinel
		/// for an empty sequence. For values 5, 5, 7 it holds 5, keeps 5, then becomes null and
		/// stops; all-null values also return null.
		/// </summary>
		internal object ExtractCommonValue(IEnumerable<FrameworkElement> elements, string propName)
		{
			object obj = NoValue.Value;
			foreach (FrameworkElement element in elements)
			{
				object propertyValue = TypeHelper.GetPropertyValue(element, propName);
				if (obj == NoValue.Value)
				{
					obj = propertyValue;
				}
				else if (!object.Equals(obj, propertyValue))
				{
					obj = null;
					break;
				}
			}
			return obj;
		}

		internal static void AddAdornerToLayer(FrameworkElement element, Adorner adorner)
		{
			// When the element has no adorner layer yet, the lookup is retried synchronously at
			// Background priority, after pending layout and render; if there is still none, the
			// adorner is not added.
			AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(element);
			if (adornerLayer != null)
			{
				adornerLayer.Add(adorner);
			}
			else
			{
				element.Dispatcher.Invoke(delegate
				{
					AdornerLayer adornerLayer2 = AdornerLayer.GetAdornerLayer(element);
					adornerLayer2?.Add(adorner);
				}, DispatcherPriority.Background);
			}
		}

		/// <summary>
		/// For each key and text, reuses the project item's matching linked file or has the sandbox
		/// create one, writes the text to its path and opens its editor if present. Null or empty
		/// input does nothing.
		/// </summary>
		internal void ImportLocalizations(IDictionary<string, string> localizations, ProjectItemFile projectItem, IStudioSandbox sandbox)
		{
			if (localizations == null || localizations.Count <= 0)
			{
				return;
			}
			foreach (KeyValuePair<string, string> localization in localizations)
			{
				ProjectItemLinked projectItemLinked;
				if (projectItem.HasLinkFile(localization.Key, true))
				{
					projectItemLinked = projectItem.GetLinkFile(localization.Key, true);
				}
				else
				{
					projectItemLinked = sandbox.NewLocalization(projectItem, localization.Key);
				}
				sandbox.CreateFile(projectItemLinked.FullPath, localization.Value);
				if (projectItemLinked.Editor != null)
				{
					projectItemLinked.Editor.Open();
				}
			}
		}

		/// <summary>
		/// Deselects everything first, so the selection ends up as exactly the given elements.
		/// </summary>
		internal void SetSelected(IEnumerable<FrameworkElement> elements, bool allowFocus)
		{
			DeselectAll(null);
			foreach (FrameworkElement element in elements)
			{
				Select(element, allowFocus);
			}
		}

		/// <summary>
		/// Drops focus when this element holds it. The adorner is removed later at Loaded priority
		/// while the element collapses at once; unregistered or already collapsed elements are left
		/// as they are, but their children are still visited, through the container's elements or
		/// else the Panel children.
		/// </summary>
		internal void Hide(FrameworkElement element)
		{
			if (_focusItem == element)
			{
				SetFocusItem(null, keepSelected: false);
			}
			if (IsElementRegistered(element, out var adorner) && element.Visibility != Visibility.Collapsed)
			{
				element.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)delegate
				{
					if (adorner.Parent is AdornerLayer adornerLayer)
					{
						adornerLayer.Remove(adorner);
					}
				});
				if (!_itemsHidden.ContainsKey(element))
				{
					_itemsHidden[element] = new HideInfo(adorner, element.Visibility);
					element.Visibility = Visibility.Collapsed;
				}
			}
			if (element is IDesignControlsContainer container)
			{
				foreach (FrameworkElement e in ContainerExtensions.EnumerateElements(container, false, false))
				{
					Hide(e);
				}
				
				return;
			}
			if (element is Panel panel)
			{
				foreach (FrameworkElement item in panel.Children.OfType<FrameworkElement>())
				{
					Hide(item);
				}
			}
		}

		/// <summary>
		/// Only elements recorded by Hide get their visibility and adorner back; children are
		/// visited as in Hide even when the parent was not hidden.
		/// </summary>
		internal void Show(FrameworkElement element)
		{
			if (_itemsHidden.TryGetValue(element, out var value))
			{
				AdornerLayer.GetAdornerLayer(element);
				element.Visibility = value.Visibility;
				AddAdornerToLayer(element, value.Adorner);
				_itemsHidden.Remove(element);
			}
			if (element is IDesignControlsContainer container)
			{
				foreach (FrameworkElement e in ContainerExtensions.EnumerateElements(container, false, false))
				{
					Show(e);
				}

				return;
			}
			if (element is Panel panel)
			{
				foreach (FrameworkElement item in panel.Children.OfType<FrameworkElement>())
				{
					Show(item);
				}
			}
		}

		/// <summary>
		/// Elements not hidden report Visible and false.
		/// </summary>
		internal bool IsElementHidden(FrameworkElement element, out Visibility originalVisibility)
		{
			if (_itemsHidden.TryGetValue(element, out var value))
			{
				originalVisibility = value.Visibility;
				return true;
			}
			originalVisibility = Visibility.Visible;
			return false;
		}

		/// <summary>
		/// Numbers NDFormPage children from 1 in order, naming each and its first AdornerDecorator,
		/// and reports to the outline at index N-1; three pages give indices 0 to 2 named Page 1 to
		/// Page 3. Other children take no number.
		/// </summary>
		internal void RenamePages(NDFormPagesContainer pagesContainer, IOutlineListener outlineListener)
		{
			int branchNumber = 0;
			foreach (NDFormPage item in pagesContainer.Children.OfType<NDFormPage>())
			{
				Panel p = item;
				p.Name = $"ndPage{++branchNumber}";
				AdornerDecorator adornerDecorator = p.Children.OfType<AdornerDecorator>().FirstOrDefault();
				if (adornerDecorator != null)
				{
					adornerDecorator.Name = $"page{branchNumber}Decorator";
				}
				outlineListener?.ReportBranchNameChange(branchNumber - 1, FormatOutlinePageName(branchNumber));
			}
		}

		/// <summary>
		/// The picker starts in the saved folder when it still exists. Non-library files bring a
		/// warning and are skipped. For a library with satellites only the items chosen in the
		/// confirm window are kept, and a false result there ends the whole upload; others are kept
		/// as they are. The folder of the first picked file is saved only after the upload window
		/// has been shown.
		/// </summary>
		internal void UploadAssemblies(FrameworkElement parent)
		{
			string lastUploadPath = StudioConfig.GetString("Calrerix.Forms.Designer.Settings", "LastUploadLibsPath");
			OpenFileDialog dlg = new OpenFileDialog();
			Window window = Window.GetWindow(parent);
			dlg.Filter = Calrerix.XAML.Designer.Properties.Resources.FilterAssembly;
			dlg.Multiselect = true;
			dlg.CheckFileExists = true;
			dlg.CheckPathExists = true;
			dlg.Title = Calrerix.XAML.Designer.Properties.Resources.CaptionAssembly;
			if (!string.IsNullOrWhiteSpace(lastUploadPath))
			{
				dlg.InitialDirectory = (Directory.Exists(lastUploadPath) ? lastUploadPath : string.Empty);
			}
			bool? dialogResult = dlg.ShowDialog(window);
			if (dialogResult != true || true != dialogResult)
			{
				return;
			}
			IList<AssemblyItem> satelliteLibs = null;
			IList<AssemblyItem> referencesToUpload = null;
			string[] fileNames = dlg.FileNames;
			foreach (string name in fileNames)
			{
				AssemblyItem assemblyItem = AssemblyItem.FromFileName(name);
				if (assemblyItem == null)
				{
					MessageBox.Show(window, string.Format(Calrerix.XAML.Designer.Properties.Resources.ErrReferenceNotAssembly, name), Calrerix.XAML.Designer.Properties.Resources.CaptionWarning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					continue;
				}
				satelliteLibs = assemblyItem.FindSatteliteLibs();
				if (satelliteLibs.Count > 0)
				{
					Dictionary<AssemblyItem, IList<AssemblyItem>> data = new Dictionary<AssemblyItem, IList<AssemblyItem>> { [assemblyItem] = satelliteLibs };
					RefsConfirmUploadWindow refsConfirmUploadWindow = new RefsConfirmUploadWindow(data)
					{
						Owner = window
					};
					dialogResult = refsConfirmUploadWindow.ShowDialog();
					if (dialogResult == false)
					{
						return;
					}
					IList<AssemblyItem> selectedItems = refsConfirmUploadWindow.GetSelectedItems();
					if (selectedItems != null && selectedItems.Count > 0)
					{
						if (referencesToUpload == null)
						{
							referencesToUpload = new List<AssemblyItem>();
						}
						foreach (AssemblyItem item in selectedItems)
						{
							referencesToUpload.Add(item);
						}
					}
				}
				else
				{
					if (referencesToUpload == null)
					{
						referencesToUpload = new List<AssemblyItem>();
					}
					referencesToUpload.Add(assemblyItem);
				}
			}
			if (referencesToUpload != null && referencesToUpload.Count != 0)
			{
				RefsUploadWindow refsUploadWindow = new RefsUploadWindow
				{
					Owner = window,
					References = referencesToUpload
				};
				refsUploadWindow.ShowDialog();
				StudioConfig.Set("Calrerix.Forms.Designer.Settings", "LastUploadLibsPath", Path.GetDirectoryName(dlg.FileName));
			}
		}

		/// <summary>
		/// A one-based number such as 2 gives Page 2.
		/// </summary>
		internal string FormatOutlinePageName(int number)
		{
			return string.Format("Page {0}", number);
		}

		internal abstract bool IsElementSelected(FrameworkElement element);

		internal abstract bool IsElementRegistered(FrameworkElement element, out Adorner adorner);

		internal abstract void SetFocusItem(FrameworkElement newFocus, bool keepSelected, bool allowShowProperties = true);

		internal abstract void DeselectAll(FrameworkElement excludeElement);

		internal abstract void Select(FrameworkElement element, bool allowFocus);
	}
}
