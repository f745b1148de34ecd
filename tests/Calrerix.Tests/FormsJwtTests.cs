/*
 * Builds signed tokens with Token, feeds them to JwtTokenManager through SetEncodedTokens, then
 * checks validity by time window and the user name and email read from claims; GetFullEncoded is
 * checked to return the received text unchanged. JwtTokenManager is used through static calls, so
 * each test sets its tokens before asking anything.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Calrerix.Forms.Render.FormServer.Security;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// The Form Server token as JwtTokenManager keeps and judges it, and as it is sent back (JwtExtensions).
    /// </summary>
    public class FormsJwtTests
    {
        /// <summary>
        /// Each call signs with a new random 32-byte key that is then dropped, so only the claims
        /// and the optional nbf and exp times tell tokens apart; null times leave those claims out.
        /// </summary>
        private static string Token(DateTime? notBefore, DateTime? expires, params Claim[] claims)
        {
            var key = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(key);
            var credentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256);
            var token = new JwtSecurityToken("form-server", "designer", claims, notBefore, expires, credentials);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        [Fact]
        public void TokenIsSentBackAsReceived()
        {
            var encoded = Token(null, DateTime.UtcNow.AddHours(1), new Claim("unique_name", "jane"));

            // The round trip must give back exactly the encoded text, not a re-serialized header
            // and payload.
            Assert.Equal(encoded, new JwtSecurityToken(encoded).GetFullEncoded());
        }

        [Fact]
        public void ValidTokenGivesTheUser()
        {
            JwtTokenManager.SetEncodedTokens(null, Token(DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddHours(1),
                new Claim("unique_name", "jane"), new Claim("email", "jane@example.org")));

            Assert.True(JwtTokenManager.HasValidToken());
            // With true the getters answer only for a valid token; the expiry test shows that
            // false still reads the claim.
            Assert.Equal("jane", JwtTokenManager.GetNameFromFSToken(true));
            Assert.Equal("jane@example.org", JwtTokenManager.GetEmailFromFSToken(true));
        }

        [Fact]
        public void NameClaimStandsInForUniqueName()
        {
            // Without unique_name the name claim is used, and no email claim gives null.
            JwtTokenManager.SetEncodedTokens(null, Token(null, DateTime.UtcNow.AddHours(1), new Claim("name", "Jane Doe")));

            Assert.Equal("Jane Doe", JwtTokenManager.GetNameFromFSToken(true));
            Assert.Null(JwtTokenManager.GetEmailFromFSToken(true));
        }

        // ---- expiry ----

        [Fact]
        public void ExpiredTokenIsNotValid()
        {
            // Both times lie in the past: nbf two hours ago, exp one hour ago.
            JwtTokenManager.SetEncodedTokens(null, Token(DateTime.UtcNow.AddHours(-2), DateTime.UtcNow.AddHours(-1), new Claim("unique_name", "jane")));

            Assert.False(JwtTokenManager.HasValidToken());
            Assert.Null(JwtTokenManager.GetNameFromFSToken(true));
            Assert.Equal("jane", JwtTokenManager.GetNameFromFSToken(false));
        }

        [Fact]
        public void TokenBeforeItsStartIsNotValid()
        {
            JwtTokenManager.SetEncodedTokens(null, Token(DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddHours(2), new Claim("unique_name", "jane")));

            Assert.False(JwtTokenManager.HasValidToken());
        }

        [Fact]
        public void NoTokenIsNotValid()
        {
            JwtTokenManager.SetEncodedTokens(null, null);

            Assert.False(JwtTokenManager.HasValidToken());
        }
    }
}
