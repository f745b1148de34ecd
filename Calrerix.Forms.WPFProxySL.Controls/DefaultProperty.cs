using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Calrerix.Studio.Core;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class Property
    {
        public string Name { get; set; }
        public object Value { get; set; }

        public Property() { }

        /// <summary>
        /// Construct a Property from a DP and a value.
        /// </summary>
        public Property(DependencyProperty dp, object value)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }
            try
            {
                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(dp, dp.OwnerType);
                this.Name = (dpd == null || dpd.IsAttached) ? dp.OwnerType.Name + "." + dp.Name : dp.Name;
            }
            catch
            {
                this.Name = dp.OwnerType.Name + "." + dp.Name;
            }
            this.Value = value;
        }
    }

    [ContentProperty("Properties")]
    public class DefaultStyle
    {
        public const string TYPEPREFIX = "EFSX::";

        /// <summary>
        /// The set of properties which are used to set the style of a control
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<Property> Properties { get; }

        /// <summary>
        /// The control type to initialize
        /// </summary>
        public string TargetType { get; set; }

        public DefaultStyle()
        {
            this.Properties = new List<Property>();
        }

        public DefaultStyle(string typeNameShort)
            : this()
        {
            this.TargetType = typeNameShort;
        }

        public DefaultStyle(Type type) : this()
        {
            this.TargetType = TypeHelper.GetFullAndAssemblyFromQualified(type);
        }

        /// <summary>
        /// Given a property name, test if its a property which
        /// should be pre-set. If not, we allow the value to be set by 
        /// the form RenderServer but prevent it from being serialized 
        /// as compared to our defaults.
        /// </summary>
        public static bool IsNonResetProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "Canvas.Left":
                case "Canvas.Top":
                case "Content":
                case "Text":
                case "IsChecked":
                case "SelectedIndex":
                case "SelectedDate":
                case "Width":
                case "Height":
                    return true;
            }
            return false;
        }
    }
}
