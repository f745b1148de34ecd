/*
 * Exposes a document-modified flag that callers can set through the interface but not clear.
 */
namespace Calrerix.Controls.Design
{
    public interface IParentTabDocument
    {
        bool IsDocumentModified { get; }
        void SetDocumentIsModified();
    }
}
