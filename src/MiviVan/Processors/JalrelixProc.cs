/*
 * Reads links from Word's flat XML package format and handles sign-in against an OAuth service
 * using PKCE. Process parses the package into a DocBag, and GetUuidLinks extracts 36-character
 * uuid values from relationship targets. Authorize opens the browser at an authorization URL and
 * polls the plugin backend for the returned code. It then obtains an access token, from a stored
 * refresh token or by exchanging the code, and fetches user info. GetSettings downloads plugin
 * settings to a local file, and Logout sends a logout request built from stored auth values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using MiviVan.ObjectModel;
using MiviVan.State;
using MiviVan.Utils;
using log4net;
using Newtonsoft.Json;

namespace MiviVan.Processors
{
    public class JalrelixProc
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));

        /// <summary>
        /// Получаем uuid ссылок из документа текущего
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        internal List<string> GetUuidLinks(string xml)
        {
            // Null or empty input is logged and returns an empty list instead of reaching
            // XDocument.Parse.
            if (string.IsNullOrEmpty(xml))
            {
                _logger.Error("GetUuidLinks: XML is empty");
                return new List<string>();
            }
            
            var links = GetLinks(xml);
            LinkUtils.RemoveDuplicateContexts(links);

            var uuids = new List<string>();
            foreach (var link in links)
            {
                // Only the text after the last ';' is checked, and from it only the part after the
                // last '='. E.g. "a;b?uuid=" followed by a 36-character value yields that value,
                // while a value of any other length is dropped.
                var last = link.Split(';').Last();
                if (last.Contains("uuid="))
                {
                    var uuid = last.Split('=').Last();
                    if (uuid.Length == 36)
                    {
                        uuids.Add(uuid);
                    }
                }
            }
            return uuids;
        }
        
        /// <summary>
        /// Sends the access token as a Bearer header. On success the raw JSON is written to a fixed
        /// local file, and rewritelocal also passes it to UserSettings.Rewrite. Any failure,
        /// including a failed GET, is logged and returns an empty string.
        /// </summary>
        internal async Task<string> GetSettings(bool rewritelocal)
        {
            try
            {
                var uri = C.PluginUrl + "/api/private/plugin/settings";

                var headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + P.GetAccessToken());
                var settingsJson = await WebHandler.StringFromGetAsync(uri, headers);
                var config = "C:\\ProgramData\\Jalrelix\\LinkSettings.json";
                File.WriteAllText(config, settingsJson);
                if (rewritelocal)
                {
                    UserSettings.Rewrite(settingsJson);
                }
                return settingsJson;
            }
            catch (Exception e)
            {
                _logger.Error("GetSettings", e);
                return "";
            }
        }

        /// <summary>
        /// Empty input returns a bag whose Hyperlinks and Relationships are still null. Malformed
        /// XML throws from XDocument.Parse. Relationship elements are taken from anywhere in the
        /// package, but hyperlinks only from inside xmlData parts, and both lists must be set
        /// before Calc runs.
        /// </summary>
        internal DocBag Process(string xml)
        {
            DocBag bag = new DocBag();
            if (string.IsNullOrEmpty(xml))
            {
                _logger.Warn("JalrelixProc Process: XML is empty");
                return bag;
            }

            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            XDocument xdoc = XDocument.Parse(xml);
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            XNamespace r = "http://schemas.openxmlformats.org/package/2006/relationships";

            bag.Relationships = xdoc.Descendants(r + "Relationship").ToList();
            bag.Hyperlinks = xdoc.Descendants(pkg + "xmlData").Descendants(w + "hyperlink").ToList();
            bag.Calc();
            return bag;
        }
        /// <summary>
        /// Unlike Process, this reads only Relationships elements that are direct children of an
        /// xmlData element. Every child element with a Target attribute adds its value, duplicates
        /// included.
        /// </summary>
        internal List<string> GetLinks(string xml)
        {
            var links = new List<string>();
            XDocument xdoc = XDocument.Parse(xml);
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            XNamespace r = "http://schemas.openxmlformats.org/package/2006/relationships";
            var rels = xdoc.Descendants(pkg + "xmlData").Elements(r + "Relationships");
            foreach (XElement el in rels)
            {
                foreach (XNode node in el.Nodes())
                {
                    if (node is XElement rel)
                    {
                        if (rel.Attribute("Target") != null)
                        {
                            links.Add(rel.Attribute("Target").Value);
                        }
                    }
                }
            }
            return links;
        }

        /// <summary>
        /// Runs in this order: open the authorization URL in the default browser, poll for the
        /// code, store the auth info with State set to the request uuid, get tokens and user info,
        /// then start a settings refresh that rewrites local settings. Returns null when polling
        /// ends without a code.
        /// </summary>
        internal async Task<UserInfo> Authorize()
        {
            var uuid = StringUtils.FormUuid();
            var codeVerifier = PkceGenerator.GenerateCodeVerifier();
            var codeChallenge = PkceGenerator.GenerateCodeChallenge(codeVerifier);
            var sStartInfo = new System.Diagnostics.ProcessStartInfo(StringUtils.GetAuthUrl(uuid, codeChallenge))
            {
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(sStartInfo);
            // GetAuthCode blocks between its sleeps, so it runs through Task.Run to keep the
            // calling thread free.
            var authResponse = await Task.Run(() => GetAuthCode(uuid));
            if(authResponse == null)
            {
                return null;
            }
            authResponse.State = uuid; //code and uuid from response is different
            P.StoreAuthInfo(authResponse);
            var res = await Authorize(authResponse.code, codeVerifier);
            // The task is not awaited, so Authorize returns before the settings are saved;
            // GetSettings logs its own failures.
            GetSettings(true);    //no need to wait, set local
            return res;
        }

        /// <summary>
        /// The stored refresh token is tried first, and the code is exchanged only when that yields
        /// no access token. A null code returns null, but only after the refresh attempt has
        /// already run.
        /// </summary>
        internal async Task<UserInfo> Authorize(string code, string code_verifier)
        {
            var accessToken = await GetRefreshedAccessToken();
            if (code == null)
            {
                return null;
            }
            if(string.IsNullOrEmpty(accessToken))
            {
                accessToken = await GetAccessToken(code, code_verifier);
            }
            var userinfo = await GetUserInfo(accessToken);
            P.StoreUserInfo(userinfo);
            return userinfo;
        }

        private async Task<UserInfo> GetUserInfo(string accesstoken)
        {
            var uri = C.AuthUrl + "/userinfo";

            var headers = new Dictionary<string, string>();
            headers.Add("Authorization", "Bearer " + accesstoken);
            var json = await WebHandler.StringFromGetAsync(uri, headers);
            var userinfo = JsonConvert.DeserializeObject<UserInfo>(json);
            return userinfo;
        }

        /// <summary>
        /// Does nothing without a stored id token. When no State was stored, a fresh GUID without
        /// dashes is used. The request is a plain GET with no headers, and its response is only
        /// logged.
        /// </summary>
        public async Task Logout()
        {
            if (P.GetIdToken() == null)
            {
                return;
            }
            var authcode = P.GetAuthInfo().code;
            var state = P.GetAuthInfo().State ?? Guid.NewGuid().ToString().Replace("-", ""); //code and uuid from response is different
            var clientid = P.Userinfo.aud.FirstOrDefault();
            var uri = $"{C.AuthUrl}/oauth2/sessions/logout?token={authcode}&client_id={clientid}&token_type_hint=refresh_token&ui_locales=ru+en+en-GB+en-US&id_token_hint={P.GetIdToken()}&state={state}";

            var headers = new Dictionary<string, string>();

            _logger.Info("Logout()");
            var resp = await WebHandler.StringFromGetAsync(uri, headers);
            _logger.Info(resp);
        }

        /// <summary>
        /// Posts a form with grant_type authorization_code, the PKCE verifier when one is given,
        /// the escaped code and the callback redirect URI. It authenticates with a Basic header
        /// built from the client id and secret joined by ':'. The raw response goes to
        /// P.SetTokenInfo and P.WriteProtected before access_token is read from it.
        /// </summary>
        private async Task<string> GetAccessToken(string code, string code_verifier)
        {
            var uri = C.AuthUrl + "/oauth2/token";
            var data = new System.Collections.Specialized.NameValueCollection();

            data.Add("grant_type", "authorization_code");
            if (!string.IsNullOrEmpty(code_verifier))
            {
                data.Add("code_verifier", code_verifier);
            }

            data.Add("code", Uri.EscapeDataString(code));
            data.Add("redirect_uri", C.PluginUrl + "/back-auth/callback");

            var publicClientId = "CLIENT_ID_PLACEHOLDER";
            data.Add("clientId", publicClientId);
            var clientSecret = "";
            var toencode = publicClientId + ":" + clientSecret;
            var encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(toencode));
            var auth = "Basic " + encoded;
            var text = await WebHandler.StringFromPost(uri, data, auth);

            P.SetTokenInfo(text); //accesstoken..

            P.WriteProtected(P.tokensfile, text);

            var obj = JsonConvert.DeserializeObject<JalrelixResp>(text);
            return obj.access_token;
        }

        /// <summary>
        /// Returns null without sending any request when no refresh token is stored. Otherwise it
        /// sends the same kind of request as GetAccessToken with grant_type refresh_token, and
        /// stores the response through the same two calls in the opposite order.
        /// </summary>
        private async Task<string> GetRefreshedAccessToken()
        {
            var refreshToken = P.GetRefreshToken();
            if (refreshToken == null)
            {
                return null;
            }
            var uri = C.AuthUrl + "/oauth2/token";
            var data = new System.Collections.Specialized.NameValueCollection();

            data.Add("grant_type", "refresh_token");

            data.Add("refresh_token", refreshToken);

            var publicClientId = "CLIENT_ID_PLACEHOLDER";
            data.Add("clientId", publicClientId);
            var clientSecret = "";
            var toencode = publicClientId + ":" + clientSecret;
            var encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(toencode));
            var auth = "Basic " + encoded;
            var text = await WebHandler.StringFromPost(uri, data, auth);
            P.WriteProtected(P.tokensfile, text);
            P.SetTokenInfo(text);
            var obj = JsonConvert.DeserializeObject<JalrelixResp>(text);
            return obj.access_token;
        }

        /// <summary>
        /// Polls up to 200 times with 200 ms pauses, about 40 seconds plus request time. It
        /// deserializes and returns the first response that contains "code". A WebException only
        /// skips that attempt, and null is returned after the last one.
        /// </summary>
        private JalrelixResp GetAuthCode(string uuid)
        {
            string uri = C.PluginUrl + "/back-auth/getCodeByRequestId?id=" + uuid;

            string res = "";
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    res = WebHandler.StringFromGetSync(uri);
                }
                catch (WebException)
                { }

                if (res.Contains("code"))
                {
                    return JsonConvert.DeserializeObject<JalrelixResp>(res);
                }
                System.Threading.Thread.Sleep(200);
            }
            return null;
        }
    }
}
