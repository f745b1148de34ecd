namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// Text box of the form for masked input; offered when schema nodes are dropped on a form.
    /// </summary>
    public class NDMaskedTextBox : NDTextBox
    {
    }
}
