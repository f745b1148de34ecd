// Stand-in for Auth0's OIDC client (Auth0.OidcClient, not served): only the members this project calls.
// No sign-in service is rebuilt here: every login and every refresh ends in an error result, so the
// sign-in check of the studio stays in force and no token is ever issued by this stand-in.
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Results;

namespace Auth0.OidcClient
{
    public class Auth0Client
    {
        internal const string ERROR_LOGIN_UNAVAILABLE = "Sign-in to the identity provider is not available in this build.";

        private readonly Auth0ClientOptions _options;

        public Auth0Client(Auth0ClientOptions options)
        {
            _options = options;
        }

        /// <summary>
        /// Interactive login. The stand-in has no browser and no identity provider: the result is an error.
        /// </summary>
        public Task<LoginResult> LoginAsync()
        {
            return Task.FromResult(new LoginResult(ERROR_LOGIN_UNAVAILABLE, "Auth0 tenant " + _options?.Domain + " cannot be reached."));
        }

        /// <summary>
        /// Silent renewal with a stored refresh token. The stand-in cannot renew: the result is an error.
        /// </summary>
        public Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken)
        {
            return Task.FromResult(new RefreshTokenResult
            {
                Error = ERROR_LOGIN_UNAVAILABLE,
                ErrorDescription = "Auth0 tenant " + _options?.Domain + " cannot be reached."
            });
        }
    }
}
