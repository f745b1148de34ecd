namespace Calrerix.Forms.Render.FormServer.Data
{
    /// <summary>
    /// Values of Template.State (a short on the wire) that the designer tests for.
    /// </summary>
    public static class TemplateState
    {
        /// <summary>
        /// The template is no longer bound to its stored identity (released): its Uid must not be
        /// reused, so the designer clears it (or takes the form's one) before saving again.
        /// The number is not documented in the designer; it only has to differ from the state the
        /// server reports for templates saved or published in the normal way (a new template is 0).
        /// </summary>
        public const short Free = 2;
    }
}
