namespace Calrerix.Forms.Silverlight.Render
{
    /// <summary>
    /// Message texts of the render library.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// The security token has expired and no refresh token is stored to renew it.
        /// </summary>
        public const string ERROR_SECTOKEN_NOREFRESH = "The security token has expired and cannot be renewed (no refresh token is stored). Please sign in again.";
    }
}
