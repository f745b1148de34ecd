// Stand-in for AvalonEdit: only the members this project calls.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// Read access to a text.
    /// </summary>
    public interface ITextSource
    {
        int TextLength { get; }

        char GetCharAt(int offset);
    }
}
