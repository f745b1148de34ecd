/*
 * REST client for the authentication endpoint: it posts an encoded token wrapped in AuthRequest as
 * JSON and parses the response body as a new JWT.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;

using System.IdentityModel.Tokens.Jwt;
using Calrerix.Forms.Render.FormServer.Services.REST.Models;

namespace Calrerix.Forms.Render.FormServer.Services
{
    internal class AuthServiceRest : RESTClientBase
    {
        public AuthServiceRest(string baseUrl) : base(baseUrl?.TrimEnd('/') + "/auth/api/", null)
        {

        }


        public async Task<JwtSecurityToken> AuthenticateAsync(string jwt0)
        {
            var content = this.ToJsonContent(new AuthRequest(jwt0));

            var respBody = await this.PostAsync("Authenticate", bodyArg: content);

            var jwt = new JwtSecurityToken(respBody);
            return jwt;
        }

        /// <summary>
        /// Returning null makes GetClient skip the Authorization header, so this client never runs
        /// the base class's interactive token lookup.
        /// </summary>
        protected override async Task<string> GetEncodedToken()
        {
            return await Task.FromResult<string>(null);
        }
    }
}
