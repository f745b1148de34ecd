namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// A cell of a <see cref="Row"/>, as the data grid's cell events report it.
    /// </summary>
    public class RowCell
    {
    }
}
