using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Wildcat;
using Xunit;

namespace Elnerex.Wildcat.RestClient.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Sign-in is checked from the connect reply (user, session id, one account with its role)
        /// and from Connected. After sign-out, queuing a second disconnect must return false.
        /// </summary>
        [Fact]
        public void QueuedConnectSignsInAndQueuedDisconnectSignsOut()
        {
            var connect = new Recorder();
            Assert.True(Ui.Run(() => Ui.Client.QueueConnectRequest(Env.Ann, Env.AnnPassword, Env.Settings(), connect)));
            Assert.Equal("completed", connect.Wait());
            var reply = Assert.IsType<WildcatConnectResponseData>(connect.Result);
            Assert.Equal("u-ann", reply.User.UserRefId);
            Assert.False(string.IsNullOrEmpty(reply.MjSessionId));
            var account = Assert.Single(reply.Accounts);
            Assert.Equal("acc-ann", account.Key.AccountRefId);
            Assert.Equal("owner", account.Value);
            Assert.True(Ui.Run(() => Ui.Client.Connected));

            var disconnect = new Recorder();
            Assert.True(Ui.Run(() => Ui.Client.QueueDisconnectRequest(disconnect)));
            Assert.Equal("completed", disconnect.Wait());
            // Both recorders must have seen every callback on the client thread, because
            // OnClientThread stays false once any callback ran elsewhere.
            Assert.True(disconnect.OnClientThread && connect.OnClientThread);
            Assert.False(Ui.Run(() => Ui.Client.Connected));
            Assert.False(Ui.Run(() => Ui.Client.QueueDisconnectRequest(new Recorder())));
        }

        [Fact]
        public void DirectConnectAndDisconnectSignInAndOut()
        {
            var reply = Assert.IsType<WildcatConnectResponseData>(Ui.Execute(() => Ui.Client.Connect(Env.Ann, Env.AnnPassword, Env.Settings())));
            Assert.Equal("Ann Archer", reply.User.DisplayName);
            Assert.True(Ui.Run(() => Ui.Client.Connected));
            // A queued request that completes after a direct connect shows that it can use the
            // session the direct call opened.
            Assert.Equal("completed", Env.Queue(r => new WildcatGetFolderListRequest(null, false, r)).Wait());

            // Disconnect's task ends with null rather than with a reply object.
            Assert.Null(Ui.Execute(() => Ui.Client.Disconnect()));
            Assert.False(Ui.Run(() => Ui.Client.Connected));
            using (var plain = new HttpClient())
            {
                var old = new HttpRequestMessage(HttpMethod.Get, Env.Server.Url + "api/items?parentId=");
                old.Headers.Add("Cookie", "mjSessionId=" + reply.MjSessionId);
                var answer = plain.SendAsync(old).Result;
                Assert.Equal(HttpStatusCode.Unauthorized, answer.StatusCode);
                Assert.Equal("4000", answer.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void WrongPasswordIsReportedAsAFailure()
        {
            // Both paths report code 4010. The direct call returns the RestRequestError itself,
            // and the queued one ends in OnRequestFailed, which the Recorder notes as "failed
            // 4010".
            var error = Assert.IsType<RestRequestError>(Ui.Execute(() => Ui.Client.Connect(Env.Ann, "wrong", Env.Settings())));
            Assert.Equal(HttpStatusCode.Unauthorized, error.HttpStatusCode);
            Assert.Equal(4010, error.RestErrorCode);

            var queued = new Recorder();
            Assert.True(Ui.Run(() => Ui.Client.QueueConnectRequest(Env.Ann, "wrong", Env.Settings(), queued)));
            Assert.Equal("failed 4010", queued.Wait());
            Assert.False(Ui.Run(() => Ui.Client.Connected));
        }

        [Fact]
        public void InvalidCertificateSettingsPreventConnecting()
        {
            var missing = Env.Settings();
            missing.CertificatePath = Path.Combine(Path.GetTempPath(), "no-such-certificate.p12");
            var wrongPassword = Env.Settings();
            wrongPassword.CertificatePassword = "not-the-password";
            foreach (var settings in new[] { missing, wrongPassword })
            {
                // Ui.Run is used rather than Ui.Execute, so the null checked here is what Connect
                // itself returned. With a missing certificate file or a wrong certificate
                // password, Connect gives no task and queuing a connect is refused.
                Assert.Null(Ui.Run(() => Ui.Client.Connect(Env.Ann, Env.AnnPassword, settings)));
                Assert.False(Ui.Run(() => Ui.Client.QueueConnectRequest(Env.Ann, Env.AnnPassword, settings, new Recorder())));
            }
        }

        [Fact]
        public void QuotesAndBackslashesInThePasswordReachTheServerIntact()
        {
            // The quoted text "cid-secret" in the settings becomes the JSON literal "c\"i\\d",
            // which the server reads as c"i\d. The C# literal below is that same text, so the
            // sign-in works only if the quote and backslash arrive unaltered. This runs on a
            // server of its own, so the shared one keeps its settings.
            using (var server = new StandIn(Env.WriteSettings(s => s.Replace("\"cid-secret\"", "\"c\\\"i\\\\d\""))))
            {
                var reply = Env.Connect("cid@example.com", "c\"i\\d", server.Url);
                Assert.Equal("u-cid", reply.User.UserRefId);
            }
        }

        [Fact]
        public void DirectRequestReturnsTheConvertedResultOrTheError()
        {
            var top = Env.TopFolder();
            Assert.Equal("Ann's Files", top.Name);
            var folders = Env.Direct<List<WildcatFolder>>(new WildcatGetFolderListRequest(top.Id));
            // Only Archive and Projects are compared, after sorting. Other folders in Ann's top
            // folder, such as those NewFolder adds on the shared server, do not affect the check.
            Assert.Equal(new[] { "Archive", "Projects" }, folders.Select(f => f.Name).Where(n => n == "Archive" || n == "Projects").OrderBy(n => n));

            var error = Env.Direct<RestRequestError>(new WildcatGetFolderRequest("no-such-folder", false));
            Assert.Equal(HttpStatusCode.NotFound, error.HttpStatusCode);
            Assert.Equal(-1, error.RestErrorCode);

            // The function given to the Listener returns an indented JSON array. The tags request
            // then shows that the client turns such a reply into a List<string>.
            using (var listener = new Listener(head => "[\n  \"red\",\n  \"blue\"\n]"))
            {
                Env.Connect(url: listener.Url);
                Assert.Equal(new[] { "red", "blue" }, Env.Direct<List<string>>(new WildcatGetTagsRequest("f1")));
            }
        }
    }
}
