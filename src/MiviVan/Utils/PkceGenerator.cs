/*
 * Creates the PKCE pair: a random code verifier and its SHA-256 challenge, both base64url without
 * padding. The challenge goes into the login URL built by GetAuthUrl.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MiviVan.Utils
{
    /// <summary>
    /// PKCE по RFC 7636, метод S256
    /// </summary>
    internal static class PkceGenerator
    {
        internal static string GenerateCodeVerifier()
        {
            // 32 random bytes encode to 43 characters once the padding is trimmed, the shortest
            // verifier RFC 7636 allows.
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return Base64Url(bytes);
        }

        internal static string GenerateCodeChallenge(string codeVerifier)
        {
            using (var sha = SHA256.Create())
            {
                return Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));
            }
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
