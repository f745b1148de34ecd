namespace Calrerix.Studio.Windows
{
    /// <summary>
    /// A column of a grid control offered in SchemaNodeWindow (shown by DisplayName, selected by Name).
    /// </summary>
    public class ColumnWrapper
    {
        public ColumnWrapper(int index, string displayName, string name)
        {
            Index = index;
            DisplayName = displayName;
            Name = name;
        }

        /// <summary>
        /// Gets the position of the column in the grid's column list.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Gets the column's header.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the name of the column's bound value.
        /// </summary>
        public string Name { get; }
    }
}
