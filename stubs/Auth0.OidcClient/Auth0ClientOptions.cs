// Stand-in for Auth0's OIDC client (Auth0.OidcClient, not served): only the members this project calls.
// It signs nobody in; see Auth0Client.
using System.Net.Http;

namespace Auth0.OidcClient
{
    /// <summary>
    /// Settings of an Auth0 tenant login, as JwtTokenManager fills them.
    /// </summary>
    public class Auth0ClientOptions
    {
        public string Domain { get; set; }

        public string ClientId { get; set; }

        public string RedirectUri { get; set; }

        public string PostLogoutRedirectUri { get; set; }

        public string Scope { get; set; }

        public HttpMessageHandler RefreshTokenMessageHandler { get; set; }
    }
}
