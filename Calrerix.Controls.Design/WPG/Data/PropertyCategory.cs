using System.Collections.Generic;

namespace WPG.Data
{
    /// <summary>
    /// A named group of properties (from their CategoryAttribute) as the categorized grid shows it.
    /// </summary>
    public class PropertyCategory
    {
        public PropertyCategory(string name, IList<Property> items)
        {
            Name = name;
            Items = items;
        }

        public string Name { get; }

        public IList<Property> Items { get; }
    }
}
