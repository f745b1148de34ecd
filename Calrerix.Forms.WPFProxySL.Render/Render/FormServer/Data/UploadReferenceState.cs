/*
 * Outcome codes for an upload, numbered the same as the service contract's UploadReferenceState.
 */
namespace Calrerix.Forms.Render.FormServer.Data
{
    public enum UploadReferenceState : int
    {
        Failed = 0,
        Completed = 1,
        InvalidName = 2,
    }
}
