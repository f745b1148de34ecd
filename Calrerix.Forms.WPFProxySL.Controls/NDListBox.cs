/*
 * Turns a ListBox's items and selection into an XML string of row elements with value and selected
 * attributes, and applies such a string back to the list. Reading DataSource writes either every
 * item or only the selected ones, depending on AllRowsData. Writing it parses the XML. When
 * AllRowsData is true it rebuilds ItemsSource through GenerateData, and then it selects items
 * whose content text matches a selected row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Calrerix.Forms.Silverlight.Controls
{
	public class NDListBox : ListBox
	{
		private const string cBLANK_DATASOURCE = "<DataSource />";
		private const string cMEMBER_PATH = "value";
		private const string cATTR_SELECTED = "selected";
		//Имя свойства отдает true если вывести надо все строки из Items, false - тросто добавить к ним выделенные если нет
		public static readonly DependencyProperty AllRowsDataProperty = DependencyProperty.Register("AllRowsData", typeof(bool), typeof(NDListBox), new PropertyMetadata(false));
		[DataMember(Order = 0)]
		public bool AllRowsData
		{
			get { return (bool)GetValue(AllRowsDataProperty); }
			set { SetValue(AllRowsDataProperty, value); }
		}
		/// <summary>
		/// Set to false when parsing or applying a DataSource value fails.
		/// </summary>
		private bool DataSourceReady { get; set; }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DataMember(Order = 1)]
		public string DataSource
		{
			get
			{
				return GetXDataSource().ToString();
			}
			set
			{
				// Malformed XML, a selected attribute that is not a boolean, or a selected row
				// with no value attribute each throw, and the rest of the update is skipped
				// without notice.
				try
				{
					XDocument xdoc = XDocument.Parse(value);
					if (AllRowsData) // Мы должны перезаписать содержимое ИТЕМОВ
					{
						this.ItemsSource = GenerateData(xdoc);
					}
					// This only adds to the selection, so items that are already selected stay
					// selected even when their row says false.
					SetSelectedItems(xdoc);
				}
				catch (Exception)
				{
					DataSourceReady = false;
				}

			}
		}

		private void SetSelectedItems(XDocument value)
		{
			foreach (XElement row in value.Root.Elements("row"))
			{
				// A row with no selected attribute counts as not selected.
				if ((row.Attribute(cATTR_SELECTED) != null) && Convert.ToBoolean(row.Attribute(cATTR_SELECTED).Value))
				{
					var item = FindItemByValue(row.Attribute(cMEMBER_PATH).Value);
					if (item == null) continue;
					item.IsSelected = true;
				}
			}
		}

		private ListBoxItem FindItemByValue(string value)
		{
			foreach (object obj in this.Items)
			{
				// An entry may be a ListBoxItem itself or a data object whose container is looked
				// up, and an entry with no container yet is skipped. When values repeat, the first
				// match is returned.
				ListBoxItem item = obj as ListBoxItem ?? this.ItemContainerGenerator.ContainerFromItem(obj) as ListBoxItem;
				if (item != null && Convert.ToString(item.Content) == value) return item;
			}
			return null;
		}

		private XDocument GetXDataSource()
		{
			XDocument retVal = XDocument.Parse(cBLANK_DATASOURCE);
			foreach (var item in AllRowsData ? this.Items : this.SelectedItems)
			{
				var el = new XElement(XName.Get("row"));
				if (item is ListBoxItem)
				{
					el.SetAttributeValue(cMEMBER_PATH, Convert.ToString(((ListBoxItem)item).Content));
				}
				else
				{
					el.SetAttributeValue(cMEMBER_PATH, Convert.ToString(item));
				}
				// XAttribute writes the bool as "true" or "false", which Convert.ToBoolean in
				// SetSelectedItems reads back.
				bool isSelected = this.SelectedItems.Contains(item);
				el.Add(new XAttribute(cATTR_SELECTED, isSelected));
				((XElement)retVal.FirstNode).Add(el);
			}
			return retVal;
		}

		/// <summary>
		/// Kept across calls so that GenerateData updates one collection in place and returns the
		/// same instance each time.
		/// </summary>
		SortableCollectionView _rows = new SortableCollectionView();

		internal SortableCollectionView GenerateData(XDocument value)
		{
			if (value != null && value.Root != null)
			{
				var rows = value.Root.Elements("row");
				for (int i = 0; i < rows.Count(); i++)
				{
					Row newRow = new Row();
					foreach (object key in Items)
					{
						newRow[cMEMBER_PATH] = "";
					}
					newRow[cMEMBER_PATH] = (string)rows.ElementAt(i).Attribute(cMEMBER_PATH) ?? "";
					newRow["Id"] = i;

					// An existing slot is replaced by inserting at i and then removing the old
					// row, which has moved to i+1. For example, with 5 old rows and 3 new ones,
					// slots 0 to 2 are replaced and the while loop drops the last two.
					if (i < _rows.Count)
					{
						_rows.Insert(i, newRow);
						_rows.RemoveAt(i + 1);
					}
					else
						_rows.Add(newRow);
				}
				while (_rows.Count > rows.Count())
					_rows.RemoveAt(_rows.Count - 1);
			}
			return _rows;
		}
	}
}
