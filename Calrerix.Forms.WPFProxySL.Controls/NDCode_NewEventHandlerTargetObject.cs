/*
 * Wraps an event-handler target object: ToString writes a FrameworkElement as "Name [TypeName]",
 * GetEvents lists the object's public events by reflection, and the static helpers split such text
 * at its first '['.
 */
using System;
using System.Reflection;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class NDCode_NewEventHandlerTargetObject
    {
        public object fObject;

        public override string ToString()
        {
            if (fObject is System.Windows.FrameworkElement)
                return String.Format("{0} [{1}]", ((System.Windows.FrameworkElement)fObject).Name, fObject.GetType().Name);

            return fObject == null ? "" : fObject.ToString();
        }

        public EventInfo[]  GetEvents()
        {
            // Returns null rather than an empty array when no target is set.
            if (fObject == null)
                return null;

            return fObject.GetType().GetEvents();
        }

        public static string NameFromDescription(string desc)
        {
            if (String.IsNullOrEmpty(desc))
                return "";

            desc = desc.Trim();
            int index = desc.IndexOf('[');
            // Index 0 also fails, so "[Grid]" has no name and gives "".
            if (index <= 0)
                return "";

            return desc.Substring(0, index).Trim();
        }

        public static string TypeFromDescription(string desc)
        {
            if (String.IsNullOrEmpty(desc))
                return "";

            desc = desc.Trim();
            int index = desc.IndexOf('[');
            if (index < 0)
                return "";

            // The type keeps its brackets, so "ok [Button]" gives "[Button]".
            return desc.Substring(index).Trim();
        }
    } // end class NDCode_NewEventHandlerTargetObject
} // end ns
