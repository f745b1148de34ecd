/*
 * An attribute, allowed only on classes, that carries a name and a description. The constructor
 * supplies both values, and either can be changed later through its setter.
 */
using System;

namespace Calrerix.Studio.Core.Designers
{
    [System.AttributeUsage(AttributeTargets.Class)]
    public sealed class EditorAttribute : Attribute
    {
        private string _name;
        private string _description;

        public EditorAttribute(string name, string description)
        {
            _name = name;
            _description = description;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
