/*
 * Keeps the signed-in user's data both in static fields and in files under a fixed ProgramData
 * folder: user info as plain JSON, auth info written through DPAPI, and tokens read through the
 * same protected reader. GetUserInfo loads both caches from disk, so until it or SetTokenInfo
 * runs, GetAccessToken returns null and API calls go out without a bearer header. Logout empties
 * the caches and deletes all three files.
 */
using MiviVan.ObjectModel;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MiviVan.State  //persistent
{
    public static class P
    {
        public static string tokensfile = "C:\\ProgramData\\Jalrelix\\Tokens.json";
        private static string userinfofile = "C:\\ProgramData\\Jalrelix\\UserInfo.json";
        private static string authinfofile = "C:\\ProgramData\\Jalrelix\\AuthInfo.json";
        private static UserInfo _userInfo;
        private static JalrelixResp _tokeninfo;


        /// <summary>
        /// Updates the cache first, then overwrites the plain JSON file; the token cache is left as
        /// it is.
        /// </summary>
        internal static void StoreUserInfo(UserInfo userInfo)
        {
            _userInfo = userInfo; //кеширование

            string userinfo = JsonConvert.SerializeObject(userInfo);
            File.WriteAllText(userinfofile, userinfo);
        }

        public static UserInfo Userinfo => _userInfo;

        /// <summary>
        /// Only the cached user info counts here; tokens are not checked.
        /// </summary>
        internal static bool IsLogged()
        {
            return _userInfo != null;
        }

        internal static bool IsPremium()
        {
            return "premium" == _userInfo?.GetTariff();
        }

        internal static void Logout()
        {
            _userInfo = null;
            _tokeninfo = null;
            if (File.Exists(userinfofile))
            {
                File.Delete(userinfofile);
            }
            if (File.Exists(tokensfile))
            {
                File.Delete(tokensfile);
            }
            if (File.Exists(authinfofile))
            {
                File.Delete(authinfofile);
            }
        }

        /// <summary>
        /// Tokens are loaded even when the user file is missing; in that case null is returned and
        /// any user cached earlier stays in place.
        /// </summary>
        internal static UserInfo GetUserInfo()
        {
            if (File.Exists(tokensfile))
            {
                _tokeninfo = JsonConvert.DeserializeObject<JalrelixResp>(ReadProtected(tokensfile));
            }
            if (File.Exists(userinfofile))
            {
                _userInfo = JsonConvert.DeserializeObject<UserInfo>(File.ReadAllText(userinfofile));
                return _userInfo;
            }
            return null;
        }

        internal static string GetAccessToken()
        {
            return _tokeninfo?.access_token;
        }

        internal static string GetIdToken()
        {
            return _tokeninfo?.id_token;
        }


        internal static void StoreAuthInfo(JalrelixResp resp)
        {
            string authinfo = JsonConvert.SerializeObject(resp);
            WriteProtected(authinfofile, authinfo);
        }

        /// <summary>
        /// Expects the file to exist, since File.ReadAllBytes throws when it does not.
        /// </summary>
        internal static JalrelixResp GetAuthInfo()
        {
            return JsonConvert.DeserializeObject<JalrelixResp>(ReadProtected(authinfofile));
        }

        // коды и токены в общей папке читает только текущий пользователь Windows (DPAPI)
        internal static void WriteProtected(string path, string text)
        {
            File.WriteAllBytes(path, ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Bytes that DPAPI cannot unprotect for this user are decoded as plain UTF-8, so one
        /// reader serves both the protected and the plain file form.
        /// </summary>
        private static string ReadProtected(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
            }
            catch (CryptographicException)
            {
                return Encoding.UTF8.GetString(data); //записан до шифрования
            }
        }

        /// <summary>
        /// Reads the file on every call instead of using the cache; a missing file, bad JSON or a
        /// null parse result all give null.
        /// </summary>
        internal static string GetRefreshToken()
        {
            if (!File.Exists(tokensfile))
            {
                return null;
            }

            string tokens = ReadProtected(tokensfile);
            try
            {
                return JsonConvert.DeserializeObject<JalrelixResp>(tokens).refresh_token;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Changes only the memory cache; a reply that fails to parse leaves the previous tokens in
        /// place.
        /// </summary>
        internal static void SetTokenInfo(string resp)
        {
            try
            {
                _tokeninfo = JsonConvert.DeserializeObject<JalrelixResp>(resp);
            }
            catch (Exception)
            {
            }
        }
    }
}
