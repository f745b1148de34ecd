namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// A new value for one named cell of a <see cref="Row"/>. RowIndexConverter.ConvertBack hands it to
    /// the row's Data property, which stores Value under Name.
    /// </summary>
    public class PropertyValueChange
    {
        public string Name { get; private set; }

        public object Value { get; private set; }

        public PropertyValueChange(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
