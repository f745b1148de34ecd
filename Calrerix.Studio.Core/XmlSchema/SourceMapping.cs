/*
 * Describes where one schema node takes its value: a named control and one of its properties, plus
 * either a row/column path or a custom XPath, depending on the value type. A mapping is built from
 * a "control.Property" string and a row XPath, read from saved mapping XML against a known
 * control, or copied from a base mapping. ToXml writes the attributes that FromXML reads back. The
 * row is NaN when unset and positive infinity for a repeating "*" row, and XPath and RowString
 * both derive their text from that encoding.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Windows;
using System.Reflection;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Properties;
namespace Calrerix.Studio.Core.XmlSchema
{
	public class SourceMapping : SourceMappingBase
	{
		private const String ATTR_COLUMN = "column";
		private const String ATTR_ELEMENT = "element";
		private const String ATTR_ROW = "row";
		private FrameworkElement _element;
		private double _row;
		private string _column;
		public FrameworkElement Element
		{
			get { return _element; }
			set
			{
				// Setters compare before assigning, so PropertyChanged fires only on a real
				// change.
				bool changed = _element != value;
				_element = value;
				if (changed) OnPropertyChanged("Element");
			}
		}
		public double Row
		{
			get { return _row; }
			set
			{
				bool changed = (_row != value);
				_row = value;
				if (changed) OnPropertyChanged("Row");
			}
		}
		public string Column
		{
			get { return _column; }
			set
			{
				bool changed = (_column != value);
				_column = value;
				if (changed) OnPropertyChanged("Column");
			}
		}
		public string XPath
		{
			get
			{
				// Example: Row 2 with Column "Name" gives "row[2]/column[@name='Name']", and Row
				// infinity with no column gives "row[*]". A NaN row gives an empty string even
				// when a column is set.
				return (!double.IsNaN(_row))
					? ((!String.IsNullOrEmpty(_column))
						? String.Format("row[{0}]/column[@name='{1}']", RowString, _column)
						: String.Format("row[{0}]", RowString))
					: String.Empty;
			}
		}
		public string Source
		{
			get
			{
				// Both the control and the property must be resolved, giving for example
				// "txtName.Text"; if either is missing the source reads as empty.
				return (_element != null && _propertyInfo != null)
					? String.Format("{0}.{1}", _element.Name, _propertyInfo.Name)
					: String.Empty;
			}
		}
		private string RowString
		{
			get
			{
				// The "0" format writes whole numbers, so 3 becomes "3"; infinity becomes "*", the
				// repeating form that ParseSourceXPath accepts.
				return ((!double.IsNaN(_row))
					? ((_row != double.PositiveInfinity)
						? _row.ToString("0")
						: "*")
					: String.Empty);
			}
		}
		public bool IsRepeating
		{
			get { return _row == double.PositiveInfinity; }
		}
		public SourceMapping()
		{
			_row = double.NaN;
			_column = null;
		}
		public SourceMapping(ESchemaValueType valueType, PropertyInfo valueProp, string customXPath)
			: base(valueType, valueProp, customXPath)
		{
			_row = double.NaN;
			_column = null;
			if (valueType == ESchemaValueType.CustomXPath)
			{
				_customXPath = customXPath;
			}
		}
		public SourceMapping(SourceMappingBase baseMapping)
			: this(
				baseMapping.ValueType,
				baseMapping.Property,
				baseMapping.CustomXPath)
		{
		}
		public SourceMapping(SourceMappingBase baseMapping, FrameworkElement element)
			: this(baseMapping)
		{
			_element = element;
		}
		public SourceMapping(ESchemaValueType valueType, string source, string valueXPath, ControlInfoCollection controls)
			: this()
		{
			if (String.IsNullOrEmpty(source)) throw new ArgumentNullException("source");
			ParseSource(source, controls);
			if (valueType == ESchemaValueType.XPath)
			{
				ParseSourceXPath(valueXPath);
			}
			else if (valueType == ESchemaValueType.CustomXPath)
			{
				_customXPath = valueXPath;
			}
			_valueType = valueType;
		}
		/// <summary>
		/// Copies fields directly, so no change notifications fire; the clone refers to the same
		/// control and PropertyInfo objects.
		/// </summary>
		public SourceMapping Clone()
		{
			return new SourceMapping()
			{
				_column = _column,
				_customXPath = _customXPath,
				_element = _element,
				_propertyInfo = _propertyInfo,
				_row = _row,
				_valueType = _valueType
			};
		}
		public override void ToXml(XmlElement xSource)
		{
			base.ToXml(xSource);
			if (xSource == null) return;
			xSource.SetAttribute(ATTR_COLUMN, _column);
			xSource.SetAttribute(ATTR_ELEMENT, (_element == null) ?
				"" : _element.Name);
			xSource.SetAttribute(ATTR_ROW, 
				double.IsNaN(_row) ? "" : _row.ToString());
		}
		/// <summary>
		/// Returns null for a null element. The control and its property are bound only when the
		/// saved element name equals control.Name; otherwise they stay unset while the other
		/// attributes are still read. An unparsable value type leaves the enum's default, and an
		/// empty row attribute becomes NaN.
		/// </summary>
		public static SourceMapping FromXML(XmlElement xMapping, FrameworkElement control)
		{
			if (xMapping == null) return null;
			var mapping = new SourceMapping();
			if (xMapping.HasAttribute(ATTR_CUSTOMXPATH))
			{
				mapping.CustomXPath = xMapping.GetAttribute(ATTR_CUSTOMXPATH);
			}
			if (xMapping.HasAttribute(ATTR_VALUETYPE))
			{
				Enum.TryParse(xMapping.GetAttribute(ATTR_VALUETYPE), out mapping._valueType);
			}
			if (xMapping.HasAttribute(ATTR_COLUMN))
			{
				mapping.Column = xMapping.GetAttribute(ATTR_COLUMN);
			}
			if (xMapping.HasAttribute(ATTR_ELEMENT) &&
				xMapping.GetAttribute(ATTR_ELEMENT) == control.Name)
			{
				mapping.Element = control;
				if (xMapping.HasAttribute(ATTR_PROP))
				{
					mapping.FindProperty(xMapping.GetAttribute(ATTR_PROP));
				}
			}
			if (xMapping.HasAttribute(ATTR_ROW))
			{
				var sRow = xMapping.GetAttribute(ATTR_ROW);
				mapping.Row = String.IsNullOrEmpty(sRow) ? double.NaN : Convert.ToDouble(sRow);
			}
			return mapping;
		}
		private void ParseSource(string source, ControlInfoCollection controls)
		{
			// The source must have exactly two dot-separated parts, for example "txtName.Text". A
			// control name not found in controls leaves both the element and the property null
			// without an error.
			var slitSrc = source.Split('.');
			if (slitSrc.Length != 2)
				throw new ArgumentException("Invalid schema node source!");
			_element = controls.FirstOrDefault(ci => ci.Element.Name == slitSrc[0])?.Element;
			if (_element != null)
			{
				FindProperty(slitSrc[1]);
			}
		}
		private void FindProperty(string propertyName)
		{
			if (_element != null)
			{
				// Matches the public property name exactly and case-sensitively; no match, or no
				// element, resets the property to null.
				foreach (PropertyInfo pi in _element.GetType().GetProperties())
				{
					if (pi.Name == propertyName)
					{
						_propertyInfo = pi;
						return;
					}
				}
			}
			_propertyInfo = null;
		}
		private void ParseSourceXPath(string sourceXPath)
		{
			if (String.IsNullOrEmpty(sourceXPath))
			{
				_row = double.NaN;
				_column = null;
				return;
			}
			// Accepts only "row[n]" or "row[*]", optionally followed by "/column[@name='word']";
			// anything else throws.
			if (!Regex.IsMatch(sourceXPath, @"\Arow\[(\*|\d+)\](?:\/column\[@name='\w+'\])?\z"))
			{
				throw new ArgumentException(String.Format(Resources.ErrInvalidSrcXPath, sourceXPath));
			}
			string[] splitSrc;
			// Captured delimiters stay in the result, so "row[3]/column[@name='abc']" splits into
			// "", "row[", "3", "]", "", "/column[@name=", "'abc'", "]", "". The row is at index 2
			// and the quoted column at index 6, while "row[3]" alone yields only five parts.
			splitSrc = Regex.Split(sourceXPath, @"(row\[)|(\])|(\/column\[@name=)");
			var nRow = -1;
			if (splitSrc[2] == "*")
			{
				_row = double.PositiveInfinity;
			}
			else
			{
				if (!int.TryParse(splitSrc[2], out nRow))
				{
					throw new ArgumentException(Resources.ErrInvalidSrcXPath);
				}
				_row = nRow;
			}
			if (splitSrc.Length > 5)
			{
				// Splitting "'abc'" on quotes gives "", "abc", "", so the column name is the
				// middle part.
				splitSrc = Regex.Split(splitSrc[6], @"'");
				if (splitSrc.Length != 3)
				{
					throw new ArgumentException(Resources.ErrInvalidSrcXPath);
				}
				_column = splitSrc[1];
			}
		}
	}
}
