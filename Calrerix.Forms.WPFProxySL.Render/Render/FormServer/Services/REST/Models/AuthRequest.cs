/*
 * Body object serialized to JSON for the authentication call, carrying one encoded token string.
 */
namespace Calrerix.Forms.Render.FormServer.Services.REST.Models
{
    public sealed class AuthRequest
    {
        public string EncodedToken { get; set; }

        public AuthRequest()
        {

        }

        public AuthRequest(string encodedToken)
        {
            EncodedToken = encodedToken;
        }
    }
}
