/*
 * Rebuilds the compact form of a parsed JWT by joining its encoded header, payload and raw
 * signature with dots, as sent in the Bearer header.
 */
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Calrerix.Forms.Render.FormServer.Security
{
    /* Provides utility and extension methods
     * 
    */

    internal static class JwtExtensions
    {
        public static string GetFullEncoded(this System.IdentityModel.Tokens.Jwt.JwtSecurityToken token)
        {
            return string.Join(".", new[] { token.EncodedHeader, token.EncodedPayload, token.RawSignature});
        }
    }

}
