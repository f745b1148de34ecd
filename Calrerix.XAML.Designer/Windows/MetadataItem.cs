namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// One metadata item of a form (edited in FormMetadataEditorWindow).
    /// </summary>
    public class MetadataItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
