using System;
using MiviVan.State;

namespace MiviVan.Utils
{
    internal static class StringUtils
    {
        internal static string FormUuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Страница входа: PKCE (S256), state = uuid запроса, ответ приходит на back-auth
        /// </summary>
        internal static string GetAuthUrl(string uuid, string codeChallenge)
        {
            return C.AuthUrl + "/oauth2/auth?client_id=CLIENT_ID_PLACEHOLDER&response_type=code&scope=openid%20offline"
                + "&redirect_uri=" + Uri.EscapeDataString(C.PluginUrl + "/back-auth/callback")
                + "&state=" + uuid
                + "&code_challenge=" + codeChallenge + "&code_challenge_method=S256";
        }

        internal static bool AnyEntry(string url)
        {
            return url.Contains("/entry/");
        }

        /// <summary>
        /// Номер документа из Id вида {numb} или {numb}.{entry}
        /// </summary>
        internal static string GetNumb(this string id)
        {
            return id.Split('.')[0];
        }
    }
}
