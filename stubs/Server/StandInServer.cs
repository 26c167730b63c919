// Plain stand-in for the web services the MiviVan add-in calls: the API (analysing, verification, documents,
// links, settings, events), the plug-in back end (settings, back-auth) and the sign-in service (OAuth2 with PKCE,
// userinfo, logout). An HttpListener on 127.0.0.1; every answer is computed from what was sent and from the catalogue.
// It has one user, whose tariff is unpaid: only a test's own call of MakePremium() buys premium and LINK_SWITCHER.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MiviVan.StandIn
{
    public class StandInServer : IDisposable
    {
        public const string Email = "ivanov@example.com";

        private static readonly Regex JobPath = new Regex(@"^/api(/private)?/plugin/(analysing|verification)/(\d+)(/result)?$");

        private readonly HttpListener _listener = new HttpListener();
        private readonly Catalogue _catalogue = new Catalogue();
        private readonly object _lock = new object();
        private readonly Dictionary<int, Job> _jobs = new Dictionary<int, Job>();
        private readonly Dictionary<string, string> _codesByState = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _challengesByCode = new Dictionary<string, string>();
        private readonly List<Session> _sessions = new List<Session>();
        private JToken _linksVersion = new JObject { ["type"] = "default", ["baseUrl"] = "" };
        private bool _premium;

        private class Job
        {
            public Task<string> Content;
            public DateTime DateFrom;
            public bool Verification;
        }

        private class Session
        {
            public string Access;
            public string Refresh;
            public string IdToken;
            public string ClientId;
        }

        public StandInServer(int port)
        {
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
        }

        public string Url { get; }

        public List<string> Events { get; } = new List<string>();

        // how long an analysing or verification job stays active, as the real service's do
        public TimeSpan JobTime { get; set; }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        // the purchase: the user's tariff becomes premium and LINK_SWITCHER is granted
        public void MakePremium()
        {
            _premium = true;
        }

        public DateTime? VerificationDateFrom(int id)
        {
            lock (_lock)
            {
                return _jobs.TryGetValue(id, out var job) && job.Verification ? job.DateFrom : (DateTime?)null;
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            int status = 200;
            string answer;
            try
            {
                lock (_lock)
                {
                    answer = Answer(request, body, ref status);
                }
            }
            catch (Exception ex)
            {
                status = 400;
                answer = new JObject { ["error"] = ex.Message }.ToString();
            }
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = answer.StartsWith("<") ? "text/html; charset=utf-8" : "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Answer(HttpListenerRequest request, string body, ref int status)
        {
            string path = request.Url.AbsolutePath;
            var session = SessionOf(request);
            string local = LocalAddress(session);
            if (path.StartsWith("/api/private/") && session == null)
            {
                status = 401;
                return "{\"error\":\"unauthorized\"}";
            }
            var jobPath = JobPath.Match(path);
            if (request.HttpMethod == "GET" && jobPath.Success)
            {
                return JobAnswer(int.Parse(jobPath.Groups[3].Value), jobPath.Groups[4].Success, ref status);
            }
            switch (request.HttpMethod + " " + path)
            {
                case "POST /api/plugin/analysing":
                case "POST /api/private/plugin/analysing":
                case "POST /api/private/plugin/verification":
                    return StartJob(JObject.Parse(body), path.EndsWith("verification"), local);
                case "POST /api/plugin/documents":
                    return DocumentsAnswer(body, null, local);
                case "POST /api/private/plugin/documents":
                    if (!_jobs.TryGetValue(int.Parse(request.QueryString["verificationId"]), out var verification) || !verification.Verification)
                    {
                        status = 404;
                        return "{\"error\":\"no such verification\"}";
                    }
                    return DocumentsAnswer(body, verification.DateFrom, local);
                case "POST /api/private/plugin/links":
                    return LinksAnswer(body, local);
                case "GET /api/private/plugin/settings":
                    return SettingsAnswer();
                case "POST /api/private/plugin/settings/update":
                    _linksVersion = JObject.Parse(body)["linksVersion"];
                    return SettingsAnswer();
                case "POST /api/plugin/events":
                    Events.Add((string)JObject.Parse(body)["type"]);
                    return "{}";
                case "GET /oauth2/auth":
                    return SignInPage(request);
                case "GET /back-auth/getCodeByRequestId":
                    string state = request.QueryString["id"];
                    if (!_codesByState.TryGetValue(state, out var code))
                    {
                        status = 404;
                        return "{}";
                    }
                    return new JObject { ["requestId"] = state, ["code"] = code, ["createdDate"] = DateTime.Now }.ToString();
                case "POST /oauth2/token":
                    return TokenAnswer(Form(body), ref status);
                case "GET /userinfo":
                    if (session == null)
                    {
                        status = 401;
                        return "{\"error\":\"unauthorized\"}";
                    }
                    return UserInfo(session);
                case "GET /oauth2/sessions/logout":
                    _sessions.RemoveAll(s => s.IdToken == request.QueryString["id_token_hint"]);
                    return "<html><body>Выход выполнен</body></html>";
            }
            status = 404;
            return "{\"error\":\"not found\"}";
        }

        // the signed-in user's address when the local version is chosen with one, else null (the base version)
        private string LocalAddress(Session session)
        {
            string baseUrl = (string)_linksVersion["baseUrl"];
            return session != null && (string)_linksVersion["type"] == "localDomain" && !string.IsNullOrWhiteSpace(baseUrl) ? baseUrl : null;
        }

        private string StartJob(JObject request, bool verification, string local)
        {
            int id = _jobs.Count + 1;
            string content = (string)request["content"];
            var jobTime = JobTime;
            _jobs[id] = new Job
            {
                Content = Task.Run(async () =>
                {
                    await Task.Delay(jobTime);
                    return _catalogue.Link(content, local);
                }),
                DateFrom = DateTime.Parse((string)request["dateFrom"]),
                Verification = verification
            };
            return new JObject { ["id"] = id, ["active"] = true, ["haserror"] = false }.ToString();
        }

        private string JobAnswer(int id, bool result, ref int status)
        {
            if (!_jobs.TryGetValue(id, out var job))
            {
                status = 404;
                return "{\"error\":\"no such job\"}";
            }
            var answer = new JObject { ["id"] = id, ["active"] = !job.Content.IsCompleted, ["haserror"] = job.Content.IsFaulted };
            if (result && job.Content.Status == TaskStatus.RanToCompletion)
            {
                answer["data"] = new JObject { ["format"] = "ooxml", ["content"] = job.Content.Result };
            }
            return answer.ToString();
        }

        // uuids or ids, {numb}.{entry} or {numb}: the documents they name with the entries asked for
        private string DocumentsAnswer(string body, DateTime? verifiedFrom, string local)
        {
            var asked = JArray.Parse(body).Select(x => (string)x).ToList();
            var data = new JArray();
            foreach (var numb in asked.Select(x => x.Split('.')[0]).Distinct())
            {
                var document = _catalogue.Documents.FirstOrDefault(d => d.Numb == numb);
                if (document == null)
                {
                    continue;
                }
                var entries = document.Entries.Where(e => asked.Contains(e.Id) || asked.Contains(numb));
                var json = new JObject
                {
                    ["Id"] = document.Numb,
                    ["Url"] = document.UrlAt(local),
                    ["Title"] = document.Title,
                    ["Status"] = document.Status,
                    ["EffectiveDate"] = document.EffectiveDate,
                    ["ExpireDate"] = document.ExpireDate,
                    ["EditDate"] = document.EditDate,
                    ["Entries"] = new JArray(entries.Select(e => new JObject { ["Id"] = e.Id, ["Url"] = e.UrlAt(local), ["Title"] = e.Title }))
                };
                if (verifiedFrom.HasValue)
                {
                    json["Changed"] = document.EditDate > verifiedFrom;
                    json["StatusInfo"] = new JObject
                    {
                        ["type"] = document.ExpireDate < DateTime.Now ? "EXPIRED" : "ACTIVE",
                        ["title"] = document.Status,
                        ["urls"] = new JArray(new JObject { ["url"] = document.UrlAt(local), ["title"] = document.Title })
                    };
                }
                data.Add(json);
            }
            return new JObject { ["Data"] = data }.ToString();
        }

        private string LinksAnswer(string body, string local)
        {
            var items = new JArray();
            lock (_catalogue.SearchLinks)
            {
                foreach (var uuid in JArray.Parse(body).Select(x => (string)x))
                {
                    if (_catalogue.SearchLinks.TryGetValue(uuid, out var link))
                    {
                        items.Add(new JObject
                        {
                            ["Id"] = uuid,
                            ["Url"] = link.Url,
                            ["Text"] = link.Phrase,
                            ["Documents"] = new JArray(link.Candidates.Select(c => new JObject { ["Id"] = c.Id, ["Url"] = c.LinkUrlAt(local), ["Title"] = c.Document.Title }))
                        });
                    }
                }
            }
            return new JObject { ["Items"] = items }.ToString();
        }

        private string SettingsAnswer()
        {
            return new JObject
            {
                ["linksVersion"] = _linksVersion,
                ["featureFlags"] = _premium ? new JArray("LINK_SWITCHER") : new JArray()
            }.ToString();
        }

        // the sign-in page: the one user signs in at once, and a code waits for the add-in under the request's state
        private string SignInPage(HttpListenerRequest request)
        {
            if (request.QueryString["code_challenge_method"] != "S256" || string.IsNullOrEmpty(request.QueryString["code_challenge"]))
            {
                throw new InvalidOperationException("PKCE S256 is required");
            }
            // redirect_uri is never read: an OAuth2 authorization endpoint would send the browser
            // back to it with code and state, while here the code only waits under state for
            // /back-auth/getCodeByRequestId, and this server has no /back-auth/callback route.
            string code = NewToken();
            _codesByState[request.QueryString["state"]] = code;
            _challengesByCode[code] = request.QueryString["client_id"] + " " + request.QueryString["code_challenge"];
            return "<html><body>Вход выполнен: " + Email + ". Вернитесь в Word.</body></html>";
        }

        private string TokenAnswer(Dictionary<string, string> form, ref int status)
        {
            Session session;
            if (form["grant_type"] == "authorization_code")
            {
                string code = Uri.UnescapeDataString(form["code"]);
                // The client is taken from a clientId field rather than OAuth2's client_id; a form
                // without it, or without grant_type, throws KeyNotFoundException, which Handle
                // turns into a 400.
                string expected = form["clientId"] + " " + Challenge(form.TryGetValue("code_verifier", out var verifier) ? verifier : "");
                if (!_challengesByCode.TryGetValue(code, out var challenge) || challenge != expected)
                {
                    status = 400;
                    return "{\"error\":\"invalid_grant\"}";
                }
                _challengesByCode.Remove(code);
                session = new Session { Refresh = NewToken(), IdToken = NewToken(), ClientId = form["clientId"] };
                _sessions.Add(session);
            }
            else
            {
                session = _sessions.FirstOrDefault(s => form["grant_type"] == "refresh_token" && s.Refresh == form["refresh_token"]);
                if (session == null)
                {
                    status = 400;
                    return "{\"error\":\"invalid_grant\"}";
                }
            }
            session.Access = NewToken();
            // expires_in is a fixed 3600, but SessionOf never checks a token's age: an access
            // token works until the session's next token call replaces it or logout removes the
            // session, whereas in OAuth2 the value is the token's lifetime in seconds.
            return new JObject
            {
                ["access_token"] = session.Access,
                ["refresh_token"] = session.Refresh,
                ["id_token"] = session.IdToken,
                ["token_type"] = "bearer",
                ["expires_in"] = 3600
            }.ToString();
        }

        private string UserInfo(Session session)
        {
            // auth_time, iat and rat are all the time of this request, while in OpenID Connect
            // auth_time is when the user signed in.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var client = new JObject { ["email"] = Email, ["tariff"] = _premium ? "premium" : "free", ["username"] = Email };
            return new JObject
            {
                ["aud"] = new JArray(session.ClientId),
                ["auth_time"] = now,
                ["iat"] = now,
                ["iss"] = Url,
                ["rat"] = now,
                ["sub"] = Email,
                ["ext"] = new JObject
                {
                    ["response"] = new JObject
                    {
                        ["params"] = new JObject { ["command_data"] = new JObject { ["client"] = client } },
                        ["success"] = 1,
                        ["version"] = 1
                    }
                }
            }.ToString();
        }

        private Session SessionOf(HttpListenerRequest request)
        {
            string authorization = request.Headers["Authorization"] ?? "";
            // The scheme must be exactly "Bearer" in that case followed by one space, though HTTP
            // treats auth scheme names as case-insensitive; any other header gives no session, and
            // a private path then gets 401.
            return authorization.StartsWith("Bearer ") ? _sessions.FirstOrDefault(s => s.Access == authorization.Substring(7)) : null;
        }

        private static Dictionary<string, string> Form(string body)
        {
            return body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
        }

        private static string Challenge(string verifier)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        private static string NewToken()
        {
            return Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
        }
    }
}
