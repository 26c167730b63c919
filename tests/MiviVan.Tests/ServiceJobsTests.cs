/*
 * Runs the add-in's sign-in, settings, link-putting and analytics calls against a StandInServer on
 * the loopback interface. ServerFixture starts one server for the whole class and points the
 * add-in's API, plugin and auth addresses at it through environment variables. xUnit builds
 * ServiceJobsTests anew for each test, and its constructor logs out, so every test starts signed
 * out. SignIn walks the PKCE code flow by hand and leaves tokens in P's files. Tests that change
 * the shared server's link version or job delay restore them in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Word;
using MiviVan.ObjectModel;
using MiviVan.Processors;
using MiviVan.StandIn;
using MiviVan.State;
using MiviVan.Utils;
using Newtonsoft.Json;
using Xunit;

namespace MiviVan.Tests
{
    // The stand-in services on a free port of 127.0.0.1, the add-in pointed at them through its address settings.
    public class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            Server = new StandInServer(FreePort());
            Server.Start();
            Environment.SetEnvironmentVariable("MIVIVAN_API_URL", Server.Url + "/api");
            Environment.SetEnvironmentVariable("MIVIVAN_PLUGIN_URL", Server.Url);
            Environment.SetEnvironmentVariable("MIVIVAN_AUTH_URL", Server.Url);
        }

        public StandInServer Server { get; }

        // a port of 127.0.0.1 that nothing listens on
        internal static int FreePort()
        {
            // Binding port 0 lets the system choose an unused port; the listener is stopped so the
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// IClassFixture gives every test here the same server; the assembly disables parallel tests,
    /// so they run one at a time over the same static P and GV state.
    /// </summary>
    public class ServiceJobsTests : IClassFixture<ServerFixture>
    {
        private const string AuthInfoFile = "C:\\ProgramData\\Jalrelix\\AuthInfo.json";
        private readonly StandInServer _server;
        private readonly JalrelixProc _proc = new JalrelixProc();

        public ServiceJobsTests(ServerFixture fixture)
        {
            _server = fixture.Server;
            P.Logout();
        }

        // what Authorize() does around the browser, which can't be opened here: the user signs in on the page,
        // the add-in fetches the code for its request and keeps it, then exchanges it
        private async Task<string> SignIn(string verifierToSend = null)
        {
            // The request id ties the sign-in page to the later code fetch; only the challenge
            // derived from the verifier goes in the URL.
            var uuid = StringUtils.FormUuid();
            var verifier = PkceGenerator.GenerateCodeVerifier();
            using (var browser = new WebClient { Encoding = Encoding.UTF8 })
            {
                browser.DownloadString(StringUtils.GetAuthUrl(uuid, PkceGenerator.GenerateCodeChallenge(verifier)));
            }
            // Fetches the code the server issued for this request id; State is set to that id
            // before the answer is stored.
            var cont = JsonConvert.DeserializeObject<JalrelixResp>(WebHandler.StringFromGetSync(C.PluginUrl + "/back-auth/getCodeByRequestId?id=" + uuid));
            cont.State = uuid;
            P.StoreAuthInfo(cont);
            // Exchanges the code with the real verifier, or with verifierToSend, which the refused
            // sign-in test sets to a wrong value.
            await _proc.Authorize(cont.code, verifierToSend ?? verifier);
            return cont.code;
        }

        [Fact]
        public async Task SignInStoresTheUserUnpaidUntilBoughtAndSignsInAgainByRefreshToken()
        {
            var code = await SignIn();
            string accessToken = P.GetAccessToken();

            // Neither the code nor the access token may appear as plain text in the files on disk.
            Assert.DoesNotContain(code, File.ReadAllText(AuthInfoFile));
            Assert.DoesNotContain(accessToken, File.ReadAllText(P.tokensfile));
            P.GetUserInfo();
            Assert.Equal(accessToken, P.GetAccessToken());
            Assert.True(P.IsLogged());
            Assert.Equal(StandInServer.Email, P.Userinfo.GetEmail());
            Assert.False(P.IsPremium());
            // An unpaid user's settings lack the LINK_SWITCHER feature.
            Assert.DoesNotContain("\"LINK_SWITCHER\"", await _proc.GetSettings(false));

            _server.MakePremium();
            // The code is spent and the verifier is wrong, so only the stored refresh token can
            // sign in again, now as a premium user.
            await _proc.Authorize(code, "the code is spent: only the refresh token signs in");

            Assert.True(P.IsPremium());
            Assert.Contains("\"LINK_SWITCHER\"", await _proc.GetSettings(false));
        }

        [Fact]
        public void TokensKeptBeforeTheyWereEncryptedAreStillRead()
        {
            // Plain JSON, as tokens were kept before encryption, must still be read.
            File.WriteAllText(P.tokensfile, "{\"access_token\":\"a1\",\"refresh_token\":\"r1\"}");

            P.GetUserInfo();

            Assert.Equal("a1", P.GetAccessToken());
            Assert.Equal("r1", P.GetRefreshToken());
        }

        [Fact]
        public async Task SignInWithAWrongVerifierIsRefused()
        {
            // A failed exchange leaves no session behind.
            await Assert.ThrowsAnyAsync<Exception>(() => SignIn("wrong verifier"));

            Assert.False(P.IsLogged());
        }

        [Fact]
        public async Task LinkVersionChoiceRoundTripsThroughTheServerIntoUserSettings()
        {
            await SignIn();
            var api = new ApiClient();

            foreach (var choice in new[] { LinkVersionType.Base, LinkVersionType.Local, LinkVersionType.Commercial })
            {
                // Only the local version sends an address; the others send an empty string and
                // read back null.
                string local = choice == LinkVersionType.Local ? "http://garant.local" : "";
                await api.SetLinkVersion(choice, local);
                // GetSettings(true) reloads settings from the server, and the object
                // UserSettings.Get() returns must also be GV.UserSettings.
                await _proc.GetSettings(true);

                var settings = UserSettings.Get();
                Assert.Equal(choice, settings.LinkVersionType);
                Assert.Equal(choice == LinkVersionType.Local ? local : null, settings.LinkVersionLocal);
                Assert.Same(settings, GV.UserSettings);
            }
        }

        [Fact]
        public async Task LogoutEndsTheSessionAndForgetsTheUser()
        {
            await SignIn();

            await _proc.Logout();
            // With the session ended, the server gives an empty string instead of settings.
            Assert.Equal("", await _proc.GetSettings(false));
            P.Logout();

            Assert.False(P.IsLogged());
            Assert.False(File.Exists(P.tokensfile));
            Assert.False(File.Exists(AuthInfoFile));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task PutLinksPutsTheServiceAnswerIntoTheDocumentAndCountsIt(bool signedIn)
        {
            if (signedIn)
            {
                await SignIn();
            }
            var document = TestWord.Open("plain.xml");

            var result = await new ApiClient().GetResult(document.Content.WordOpenXML, false, C.DefaultCheckDocsStartDate);
            document.Content.Delete();
            document.Content.InsertXML(result.data.content);
            GV.DocBag = _proc.Process(result.data.content);

            // 5 links on 4 documents, because 1003.0 and 1003.18 are fragments of one document;
            // with the one search link that makes the 6 hyperlinks in Word.
            Assert.Equal("Проставлено 5 ссылок на 4 документа", GV.DocBag.SummaryText());
            Assert.Equal(new[] { "1001.0", "1002.0", "1003.0", "1003.18", "1004.0" }, GV.DocBag.GetUuids().OrderBy(x => x));
            Assert.Single(_proc.GetUuidLinks(result.data.content));
            Assert.Equal(6, document.Hyperlinks.Cast<Hyperlink>().Count());
            Assert.Contains("Гражданского кодекса Российской Федерации", WordUtils.GetLinkTexts().Select(x => x.Text));
        }

        [Fact]
        public async Task PutLinksInTheLocalVersionWritesLinksOnTheUsersAddressAndCountsThemAsInTheBaseVersion()
        {
            var document = TestWord.Open("plain.xml");
            await SignIn();
            var api = new ApiClient();
            // Changes the shared server's setting, so the finally block puts it back to the base
            // version.
            await api.SetLinkVersion(LinkVersionType.Local, "http://garant.local");
            try
            {
                await _proc.GetSettings(true);

                var result = await api.GetResult(document.Content.WordOpenXML, false, C.DefaultCheckDocsStartDate);
                document.Content.Delete();
                document.Content.InsertXML(result.data.content);
                GV.DocBag = _proc.Process(result.data.content);

                Assert.Equal("Проставлено 5 ссылок на 4 документа", GV.DocBag.SummaryText());
                Assert.Equal(new[] { "1001.0", "1002.0", "1003.0", "1003.18", "1004.0" }, GV.DocBag.GetUuids().OrderBy(x => x));
                // Only the addresses differ from the base version: every counted link is written
                // on the user's local address.
                Assert.Equal(5, document.Hyperlinks.Cast<Hyperlink>().Count(h => h.JalrelixLink().StartsWith("http://garant.local/#/document/")));
            }
            finally
            {
                await api.SetLinkVersion(LinkVersionType.Base, "");
            }
        }

        [Fact]
        public void PutLinksWaitsForTheServiceWithoutHoldingWordsThread()
        {
            var document = TestWord.Open("plain.xml");
            var ui = new UiThread();
            JalrelixResponse result = null;
            // The server holds the job for 2.5 s; the finally block resets the delay for the other
            // tests.
            _server.JobTime = TimeSpan.FromSeconds(2.5);
            try
            {
                // The async lambda becomes an async void Action, which UiThread counts through
                // OperationStarted, so Run returns only after it has ended and result is set.
                ui.Run(async () => result = await new ApiClient().GetResult(document.Content.WordOpenXML, false, C.DefaultCheckDocsStartDate));
            }
            finally
            {
                _server.JobTime = TimeSpan.Zero;
            }

            Assert.Equal(4, _proc.Process(result.data.content).GetDistinct());
            // A longest step under 1 s while the job took 2.5 s shows that the wait did not hold
            // the posting thread.
            Assert.True(ui.LongestStep < TimeSpan.FromSeconds(1), "Word's thread was held for " + ui.LongestStep);
        }

        [Fact]
        public async Task VerificationSendsItsDateFromAndAnswersTheLinkedDocument()
        {
            await SignIn();
            var document = TestWord.Open("plain.xml");
            var dateFrom = new DateTime(2024, 10, 1);

            var result = await new ApiClient().GetResult(document.Content.WordOpenXML, true, dateFrom);

            Assert.Equal(dateFrom, _server.VerificationDateFrom(result.id));
            Assert.Equal(4, _proc.Process(result.data.content).GetDistinct());
        }

        [Fact]
        public void SendAnalyticReachesTheServer()
        {
            new ApiClient().SendAnalytic("LINK_CLARIFIED");

            // The event may reach the server after SendAnalytic returns, so this polls up to 50
            // times 100 ms, 5 s in all.
            for (int i = 0; i < 50 && !_server.Events.Contains("LINK_CLARIFIED"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains("LINK_CLARIFIED", _server.Events);
        }

        [Fact]
        public void SendAnalyticWithoutTheNetworkLeavesWordRunning()
        {
            // The variable names an unused port only while this client is constructed, and is
            // restored right after so the other tests reach the server.
            Environment.SetEnvironmentVariable("MIVIVAN_API_URL", "http://127.0.0.1:" + ServerFixture.FreePort() + "/api");
            var api = new ApiClient();
            Environment.SetEnvironmentVariable("MIVIVAN_API_URL", _server.Url + "/api");

            // UiThread rethrows an exception posted back from an async void call, so the test
            // passes only if the failed send lets nothing escape.
            new UiThread().Run(() => api.SendAnalytic("LINK_CLARIFIED"));
        }
    }
}
