/*
 * Attached properties that hold HTML export settings for any element: a CSS class list, a separate
 * class list for the element's label, a label-for target and a set of extra attributes. Class,
 * LabelClass and For turn a null new value into an empty string through their change callbacks, so
 * after being set and cleared they read as empty, while an untouched element still reads null.
 * Attributes accepts either an HtmlAttributes instance or a string, which HtmlAttributes.TryParse
 * must accept and which is then replaced by its converted form. AddClass and RemoveClass edit the
 * space-separated lists word by word, ignoring case.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Calrerix.Forms.Silverlight.Controls.PropertyClasses;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class Html5
    {

        public static readonly DependencyProperty ClassProperty;

        public static readonly DependencyProperty LabelClassProperty;

        public static readonly DependencyProperty ForProperty;

        public static readonly DependencyProperty AttributesProperty;

        static Html5()
        {
            ClassProperty = DependencyProperty.RegisterAttached("Class", typeof(string), typeof(Html5),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnClassChanged))
            {});

            LabelClassProperty = DependencyProperty.RegisterAttached("LabelClass", typeof(string), typeof(Html5), 
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnLabelClassChanged))
            {});

            // For shares OnClassChanged, so it gets the same null-to-empty-string replacement as
            // Class.
            ForProperty = DependencyProperty.RegisterAttached("For", typeof(string), typeof(Html5),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnClassChanged))
            { });

            // Registered as object so a string can be assigned and reach validation; a value the
            // validate callback rejects makes SetValue throw ArgumentException and nothing is
            // stored.
            AttributesProperty = DependencyProperty.RegisterAttached("Attributes", typeof(object), typeof(Html5),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnAttributesChanged)),
                new ValidateValueCallback(OnValidateAttributes));

        }

        private static void OnAttributesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newValueString = e.NewValue as String;
            if (newValueString != null)
            {
                // A string that passed validation is converted with HtmlAttributes' explicit
                // string conversion and stored again. That second set raises this callback with a
                // non-string value, so the re-entry stops after one round.
                d.SetValue(AttributesProperty, (HtmlAttributes)newValueString);
            }
        }

        private static bool OnValidateAttributes(object value)
        {
            // Accepted values are null, any HtmlAttributes, or a string that
            // HtmlAttributes.TryParse accepts; any other type, such as an int, is rejected.
            if (value != null && !(value is HtmlAttributes))
            {
                var validateValueString = value as String;
                if (validateValueString == null)
                    return false;
                else
                    return HtmlAttributes.TryParse(validateValueString);
            }
            else
            {
                return true;
            }
        }

        private static void OnClassChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Clearing the property raises this with NewValue null, and storing "" as a local
            // value then makes it read as an empty string. For example, SetClass(b, "x") followed
            // by SetClass(b, null) leaves GetClass(b) returning "".
            if (e.NewValue == null)
            {
                d.SetValue(e.Property, "");
            }
        }

        private static void OnLabelClassChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                d.SetValue(e.Property, "");
            }
        }

		[TypeConverter(typeof(HtmlAttributesConverter))]
		public static HtmlAttributes GetAttributes(DependencyObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return (HtmlAttributes)obj.GetValue(Html5.AttributesProperty);
		}

		/// <summary>
		/// Sets the value of <b>Attributes</b> property for a given <see cref="DependencyObject"/>.
		/// </summary>
		public static void SetAttributes(DependencyObject obj, HtmlAttributes value)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			if (value == null)
				obj.ClearValue(AttributesProperty);
			else
				obj.SetValue(Html5.AttributesProperty, value);
		}

        /// <summary>
        /// Takes plain object parameters and returns false for anything that is not a
        /// DependencyObject.
        /// </summary>
        private static bool ShouldSerializeAttributes(object obj, object manager)
        {
            var depObj = obj as DependencyObject;
            if (depObj != null)
            {
                var attributes = GetAttributes(depObj);
                // An empty HtmlAttributes set is treated the same as none, so only a set with at
                // least one entry is reported.
                return attributes != null && attributes.Count > 0;
            }
            return false;
        }

		/// <summary>
		/// ShouldSerialize method for Class property.
		/// </summary>
		/// <returns><b>true</b> if the property should be serialized.</returns>
		private static bool ShouldSerializeClass(object obj, object manager)
		{
			var depObj = obj as DependencyObject;
			if (depObj != null)
			{
				// Both null and the empty string left behind by OnClassChanged count as nothing to
				// write.
				return !String.IsNullOrEmpty(Html5.GetClass(depObj));
			}
			else
			{
				return false;
			}
		}

        /// <summary>
		/// ShouldSerialize method for LabelClass property.
		/// </summary>
		/// <returns><b>true</b> if the property should be serialized.</returns>
		private static bool ShouldSerializeLabelClass(object obj, object manager)
		{
			var depObj = obj as DependencyObject;
			if (depObj != null)
			{
				return !String.IsNullOrEmpty(Html5.GetLabelClass(depObj));
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the value of <b>Class</b> property for a given <see cref="DependencyObject"/>.
		/// </summary>
		public static string GetClass(DependencyObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return (string)obj.GetValue(Html5.ClassProperty);
		}

		/// <summary>
		/// Sets the value of <b>Class</b> property for a given <see cref="DependencyObject"/>.
		/// </summary>
		public static void SetClass(DependencyObject obj, string value)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			if (value == null)
				obj.ClearValue(Html5.ClassProperty);
			else
				obj.SetValue(Html5.ClassProperty, value);
		}

        /// <summary>
        /// Gets the value of <b>LabelClass</b> property for a given <see cref="DependencyObject"/>.
        /// </summary>
        public static string GetLabelClass(DependencyObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            return (string)obj.GetValue(Html5.LabelClassProperty);
        }

        /// <summary>
        /// Sets the value of <b>LabelClass</b> property for a given <see cref="DependencyObject"/>.
        /// </summary>
        public static void SetLabelClass(DependencyObject obj, string value)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (value == null)
                obj.ClearValue(Html5.LabelClassProperty);
            else
                obj.SetValue(Html5.LabelClassProperty, value);
        }

        /// <summary>
        /// Gets the value of <b>For</b> property for a given <see cref="DependencyObject"/>.
        /// </summary>
        public static string GetFor(DependencyObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            return (string)obj.GetValue(Html5.ForProperty);
        }

        /// <summary>
        /// Sets the value of <b>For</b> property for a given <see cref="DependencyObject"/>.
        /// </summary>
        public static void SetFor(DependencyObject obj, string value)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (value == null)
                obj.ClearValue(Html5.ForProperty);
            else
                obj.SetValue(Html5.ForProperty, value);
        }

        public static void AddClass(DependencyObject obj, string value)
        {
            AddClassCore(obj, value, false);
        }

		public static void RemoveClass(DependencyObject obj, string value)
		{
            RemoveClassCore(obj, value, false);
		}

        public static void AddLabelClass(DependencyObject obj, string value)
        {
            AddClassCore(obj, value, true);
        }

        public static void RemoveLabelClass(DependencyObject obj, string value)
        {
            RemoveClassCore(obj, value, true);
        }

        private static void AddClassCore(DependencyObject obj, string value, bool isLabel)
        {
            if (!String.IsNullOrEmpty(value))
            {
                // Split() with no arguments splits on whitespace, so one call can add several
                // classes, e.g. "big red".
                string[] newItems = value.Split();
                // An element whose class was never set reads null, so it falls back to an empty
                // string before splitting.
                List<string> cls = ((isLabel ? GetLabelClass(obj) : GetClass(obj)) ?? String.Empty).Split(new char[0], StringSplitOptions.RemoveEmptyEntries).ToList();
                foreach (var ni in newItems)
                {
                    // Matching ignores case. With an existing "x" and a value of "X y", X is
                    // skipped as already present and only y is added, giving "x y".
                    var s = cls.Where(c => String.Compare(c, ni, true) == 0).FirstOrDefault();
                    if (s == null)
                        cls.Add(ni);
                }

                // The merged list is joined with single spaces and written back through the public
                // setter.
                if (isLabel)
                    SetLabelClass(obj, string.Join(" ", cls));
                else
                    SetClass(obj, string.Join(" ", cls));

            }
        }

        private static void RemoveClassCore(DependencyObject obj, string value, bool isLabel)
        {
            if (!String.IsNullOrEmpty(value))
            {
                string[] removeItems = value.Split();
                List<string> cls = ((isLabel ? GetLabelClass(obj) : GetClass(obj)) ?? String.Empty).Split().ToList();

                foreach (var ri in removeItems)
                {
                    // ToList copies the matches first, because removing from cls while the Where
                    // query enumerates it would throw. Every case-insensitive match is removed, so
                    // "a B c b" minus "b" gives "a c".
                    foreach (var s in cls.Where(c => String.Compare(c, ri, true) == 0).ToList())
                    {
                        cls.Remove(s);
                    }
                }

                // When every class is removed, the join yields "", which the setter stores as an
                // empty string rather than clearing the property.
                if (isLabel)
                    SetLabelClass(obj, string.Join(" ", cls));
                else
                    SetClass(obj, string.Join(" ", cls));
            }
        }

    }
}
