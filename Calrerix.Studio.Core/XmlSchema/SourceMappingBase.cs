/*
 * Holds the value type, control property and custom XPath shared by source mappings. Each setter
 * raises PropertyChanged only when the value changes, and ToXml writes the three values as
 * attributes of a given XML element.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Xml;

using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Properties;

namespace Calrerix.Studio.Core.XmlSchema
{
	/// <summary>
	/// Contains the basic source mapping information - valueType, valueProperty and customXPath. 
	/// The attribute and element mapping objects should inherit from this.
	/// </summary>
	public class SourceMappingBase : INotifyPropertyChanged
	{
		#region Constants

		protected const string ATTR_CUSTOMXPATH = "customXPath";
		protected const string ATTR_PROP = "property";
		protected const string ATTR_VALUETYPE = "valueType";

		#endregion

		#region Fields

		protected ESchemaValueType  _valueType;
		protected PropertyInfo		_propertyInfo;
		protected string            _customXPath;

		#endregion

		#region Properties

		/// <summary>
		/// The data-type to be written/read.
		/// </summary>
		[DefaultValue(ESchemaValueType.None)]
		public ESchemaValueType ValueType
		{
			get { return _valueType; }
			set
			{
                // The field is always assigned; the event fires only when the value differs.
                bool perform = _valueType != value;
                _valueType = value;
                if (perform) OnPropertyChanged("ValueType");
			}
		}

		/// <summary>
		/// The control's value property to be read/written.
		/// </summary>
		public PropertyInfo Property
		{
			get { return _propertyInfo; }
			set
			{
                bool perform = _propertyInfo != value;
                _propertyInfo = value;
                if (perform) OnPropertyChanged("Property");
			}
		}

		/// <summary>
		/// Custom XPath to be used instead of the default one.
		/// </summary>
		public string CustomXPath
		{
			get { return _customXPath; }
			set
			{
                bool perform = _customXPath != value;
                _customXPath = value;
                if (perform) OnPropertyChanged("CustomXPath");
			}
		}

		#endregion

		#region Constructors
		
		/// <summary>
		/// Empty constructor.
		/// </summary>
		public SourceMappingBase()
		{
		}

		/// <summary>
		/// Construct from existing values
		/// </summary>
		/// <param name="valueType"></param>
		/// <param name="valueProp"></param>
		/// <param name="customXPath"></param>
		public SourceMappingBase(ESchemaValueType valueType, PropertyInfo valueProp, string customXPath)
		{
			// Fields are set directly, so no PropertyChanged events fire during construction.
			_valueType = valueType;
			_propertyInfo = valueProp;
			_customXPath = customXPath;
		}

        #endregion

        #region Public methods

        /// <summary>
        /// Exports to an xml node.
        /// </summary>
        /// <param name="xSource"></param>
        public virtual void ToXml(XmlElement xSource)
		{
			// A null element writes nothing.
			if (xSource != null)
			{
				xSource.SetAttribute(ATTR_CUSTOMXPATH, _customXPath);
				// The property is written by its Name, or as empty when no property is set.
				xSource.SetAttribute(ATTR_PROP, _propertyInfo != null ? _propertyInfo.Name : string.Empty);
				// The value type is written by its enum name.
				xSource.SetAttribute(ATTR_VALUETYPE, _valueType.ToString());
			}
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		
		#region Helpers

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#endregion
	}
}
