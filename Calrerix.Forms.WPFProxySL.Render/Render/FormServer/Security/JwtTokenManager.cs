using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Results;
using Microsoft.IdentityModel.Tokens;
using Calrerix.Forms.Render.FormServer.Services;
using Calrerix.Forms.Silverlight.Render;
using Calrerix.Studio.Core.Configuration;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Calrerix.Forms.Render.FormServer.Security
{
    public static class JwtTokenManager
    {
        private static JwtSecurityToken _jwtFS;
        private static JwtSecurityToken _jwt0;
        private static bool _loadTokensTried;
        private static int _tokenLock = 0;
        private static string Auth0ClientID = "";
        private static string XorDecodeKey = "<decode-key>";
        private static readonly string EFormsFactoryAuth0Domain = "identity-tenant.example";
        private static readonly string DESIGNER_REDIRECT_URL = "http://designer.example/auth";
        private static void LoadTokensFromProfile()
        {
            var jwt = StudioConfig.LoadServerSecurityToken(0);
            if (!String.IsNullOrEmpty(jwt))
                            CacheAuth0Token(new JwtSecurityToken(jwt));

            jwt = StudioConfig.LoadServerSecurityToken(1);
            if (!String.IsNullOrEmpty(jwt))
                CacheFormServerToken(new JwtSecurityToken(jwt));

            _loadTokensTried = true;
        }

        private static void SaveTokensToProfile()
        {
            StudioConfig.BeginUpdate();
            StudioConfig.SaveServerSecurityToken(0, _jwt0?.GetFullEncoded());
            StudioConfig.SaveServerSecurityToken(1, _jwtFS?.GetFullEncoded());
            StudioConfig.FinishUpdate();
        }

        public static async Task<TokenResult> GetTokenAsync(FrameworkElement ownerElement)
        {
            TokenResult tokenResult = null;
            System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch();
            st.Start();
            while (Interlocked.CompareExchange(ref _tokenLock, -1, 0) != 0)
            {
                if (st.ElapsedMilliseconds > 2000)
                {
                    st.Stop();
                    throw new Exception("Security synchronization error!");
                }
            }
            try
            {
                if (_jwtFS == null)
                    LoadTokensFromProfile();

                bool isTokenExpired = false;
                if (_jwtFS == null || (isTokenExpired = IsFSTokenExpired()))
                {
                    if (isTokenExpired)
                        await RefreshJwtTokensAsync(null);

                    if (_jwtFS == null || IsFSTokenExpired())
                    {
                        tokenResult = await LoginUserInteractively(ownerElement);

                        if (tokenResult.IsUserCanceled || tokenResult.IsError)
                            return tokenResult;
                    }

                    SaveTokensToProfile();
                }

                tokenResult = new TokenResult() { Token = _jwtFS };
                return tokenResult;

            }
            finally
            {
                _tokenLock = 0;
            }

        }

        public static void SetEncodedTokens(string jwtEncoded0, string jwtEncodedFS)
        {
            CacheAuth0Token(String.IsNullOrEmpty(jwtEncoded0) ? null : new JwtSecurityToken(jwtEncoded0));
            CacheFormServerToken(String.IsNullOrEmpty(jwtEncodedFS) ? null : new JwtSecurityToken(jwtEncodedFS));  
        }

        public static string GetNameFromFSToken(bool checkExpired)
        {
            return GetClaimFromFSToken("unique_name", checkExpired) ??
                   GetClaimFromFSToken("name", checkExpired);
        }

        public static string GetEmailFromFSToken(bool checkExpired)
        {
            return GetClaimFromFSToken("email", checkExpired) ??
                   GetClaimFromFSToken(ClaimTypes.Email, checkExpired);
        }


        public static string GetClaimFromFSToken(string claimType, bool checkExpired)
        {

            if (_jwtFS == null && !_loadTokensTried)
                        LoadTokensFromProfile();

            if (checkExpired && IsFSTokenExpired())
                return null;

            var claims = _jwtFS?.Claims;
            if (claims == null)
                return null;

            var claim = claims.FirstOrDefault(c => c.Type == claimType);
            return claim?.Value;
        } 

        /// <summary>
        /// Force to show login dialog
        /// </summary>
        /// <param name="ownerControl"></param>
        /// <param name="formServerBaseUrl"></param>
        /// <returns></returns>
        public static async Task<TokenResult> ForceAuthUI(FrameworkElement ownerControl, string formServerBaseUrl = null)
        {
            CacheAuth0Token(null, null);
            CacheFormServerToken(null);

            return await LoginUserInteractively(ownerControl, formServerBaseUrl);
        }

        /// <summary>
        /// Returns true if FSToken is in valid state.
        /// WARNING! This method doesn't try to go to server to relogin candidate the user.
        /// </summary>
        /// <returns>true if there is valid FSToken</returns>
        public static bool HasValidToken()
        {
            return !IsFSTokenExpired();
        }

        private static bool IsFSTokenExpired()
        {
            if (_jwtFS != null)
            {
                var now = DateTime.UtcNow;
                // Is it still valid?
                if (_jwtFS.ValidFrom <= now && _jwtFS.ValidTo >= now)
                    return false;
            }

            return true;
        }

        private static async Task<TokenResult> LoginUserInteractively(FrameworkElement ownerControl = null, string formServerBaseUrl = null)
        {
            //Sl0Token is not cached -> call Auth0
            if (_jwt0 == null || _jwt0.ValidTo < DateTime.UtcNow)
            {
                var auth0Options = new Auth0.OidcClient.Auth0ClientOptions
                {
                    Domain = EFormsFactoryAuth0Domain,
                    ClientId = XorDecode(Auth0ClientID, XorDecodeKey),
                    RedirectUri = DESIGNER_REDIRECT_URL,
                    Scope = "name email openid offline_access",
                    RefreshTokenMessageHandler = null
                };
                auth0Options.PostLogoutRedirectUri = auth0Options.RedirectUri;

                LoginResult loginResult = await new Auth0.OidcClient.Auth0Client(auth0Options)
                    .LoginAsync();

                if (loginResult.IsError)
                {
                    if (loginResult.Error == "UserCancel")
                    {
                        return new TokenResult { IsUserCanceled = true };
                    }
                    CacheAuth0Token(null);

                    return new TokenResult() { IsError = true, Error = loginResult.Error };
                }
                CacheAuth0Token(new JwtSecurityToken(loginResult.IdentityToken),
                                loginResult.RefreshToken);
            }

            return await RequestFormServerToken(_jwt0, formServerBaseUrl);
        }

        private static async Task<TokenResult> RequestFormServerToken(JwtSecurityToken jwt0, string formServerBaseUrl = null)
        {
            using (var client = FormServerServices.CreateAuthService(formServerBaseUrl))
            {
                var loginServiceResult = await client.AuthenticateAsync(jwt0.GetFullEncoded());
                if (loginServiceResult == null)
                {
                    return new TokenResult() { Error = "FormServer authentication failed!", IsError = true };
                }

                CacheFormServerToken(loginServiceResult);

                SaveTokensToProfile();

                return new TokenResult() { IsError = false, Token = _jwtFS };
            }
        }


        private static async Task<TokenResult> RefreshJwtTokensAsync(object state, string formServerBaseUrl = null)
        {
            var refreshToken0 = StudioConfig.LoadServerRefreshToken(0);
            if (!String.IsNullOrEmpty(refreshToken0))
            {
                var auth0Options = new Auth0.OidcClient.Auth0ClientOptions
                {
                    Domain = EFormsFactoryAuth0Domain,
                    ClientId = XorDecode(Auth0ClientID, XorDecodeKey),
                    RedirectUri = "http://designer.example/auth",
                    Scope = "name email openid offline_access",
                    RefreshTokenMessageHandler = null
                };
                auth0Options.PostLogoutRedirectUri = auth0Options.RedirectUri;


                var refreshResult = await new Auth0.OidcClient.Auth0Client(auth0Options)
                    .RefreshTokenAsync(refreshToken0);

                if (refreshResult.IsError)
                {
                    CacheAuth0Token(null);

                    return new TokenResult() { IsError = true, Error = refreshResult.Error };
                }

                refreshToken0 = refreshResult.RefreshToken;
                if (String.IsNullOrEmpty(refreshToken0))
                    refreshToken0 = String.Empty; //indicate that we don't have refresh token

                CacheAuth0Token(new JwtSecurityToken(refreshResult.IdentityToken), refreshToken0);

                return await RequestFormServerToken(_jwt0, formServerBaseUrl);
            }
            return new TokenResult() { IsError = true, Error = Messages.ERROR_SECTOKEN_NOREFRESH };
        }

        private static void CacheAuth0Token(JwtSecurityToken jwt0, string refreshToken0 = "")
        {
            _jwt0 = jwt0;
            if (refreshToken0 != String.Empty) //if refreshToken0 is empty, don't change cached refresh token
                StudioConfig.SaveServerRefreshToken(0, refreshToken0);
        }

        private static void CacheFormServerToken(JwtSecurityToken jwtFS)
        {
            _jwtFS = jwtFS;
        }

        private static string XorDecode(string text, string key)
        {
            char[] chars = text.ToCharArray();
            int keyIndex = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(key[keyIndex] ^ chars[i]);
                if (++keyIndex >= key.Length)
                    keyIndex = 0;
            }
            return new string(chars);
        }

    }


    public class TokenResult
    {
        public JwtSecurityToken Token { get; internal set; }
        public bool IsUserCanceled { get; internal set; }
        public bool IsError { get; internal set; }
        public string Error { get; internal set; }
    }
}
