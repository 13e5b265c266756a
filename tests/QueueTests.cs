/*
 * Exercises the client's request queue end to end: callbacks, cancellation before sending,
 * resending after transport failures, reconnecting after an expired session, throttling, custom
 * headers with a timeout, and the request logs. Several tests change client settings and put them
 * back in a finally block, so the values set here do not carry into other tests. Where a test
 * needs control over what the server does, it uses a StandIn it can dispose or restart, or the
 * Listener with scripted replies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Elnerex.Wildcat.RestClient.Wildcat;
using Xunit;

namespace Elnerex.Wildcat.RestClient.Tests
{
    public class QueueTests
    {
        /// <summary>
        /// Records each notification as a line of text so a test can compare the exact sequence,
        /// and completes Failed on a failed reauthentication so a test can wait for it with a
        /// timeout.
        /// </summary>
        private class Notifications : IWildcatClientNotifications
        {
            public List<string> Events { get; } = new List<string>();

            public TaskCompletionSource<string> Failed { get; } = new TaskCompletionSource<string>();

            public void OnAuthenticated(string sessionId)
            {
                Events.Add("authenticated " + sessionId);
            }

            public void OnFailedToReauthenticate()
            {
                Events.Add("failed to reauthenticate");
                // TrySetResult rather than SetResult, so a second failed reauthentication does not
                // throw.
                Failed.TrySetResult("failed");
            }

            public void OnReconnecting()
            {
                Events.Add("reconnecting");
            }
        }

        [Fact]
        public void QueuedRequestsCompleteOnTheClientThreadAndFailuresCarryTheServerCode()
        {
            var top = Env.TopFolder();
            Ui.Run(() => { Ui.Client.ConfigureRestQueue(20, 50); return true; });
            var recorders = Enumerable.Range(0, 4).Select(i => new Recorder()).ToList();
            var failing = new Recorder();
            var notes = Env.Direct<List<WildcatFile>>(new WildcatGetFileListRequest(top.Id)).Single(f => f.Name == "notes.txt");
            Ui.Run(() =>
            {
                recorders.ForEach(r => Ui.Client.QueueRequest(new WildcatGetFolderRequest(top.Id, false, r)));
                // The update names a sync version 7 above the file's current one, which the
                // assertions below expect to fail with code 4409 and HTTP 409 Conflict.
                return Ui.Client.QueueRequest(new WildcatUpdateContentRequest(notes.Id, Path.GetTempFileName(), notes.SyncVersion + 7, failing));
            });
            // All five requests are queued in one call before any result is checked; each folder
            // request must complete and report through OnClientThread that its callback ran on the
            // client thread.
            Assert.All(recorders, r => Assert.Equal("completed", r.Wait()));
            Assert.All(recorders, r => Assert.True(r.OnClientThread));
            Assert.Equal("Ann's Files", ((WildcatFolder)recorders[3].Result).Name);
            Assert.Equal("failed 4409", failing.Wait());
            Assert.Equal(HttpStatusCode.Conflict, failing.Error.HttpStatusCode);
        }

        [Fact]
        public void ARequestCanceledBeforeItIsSentIsNeverSent()
        {
            var top = Env.TopFolder();
            var name = "canceled-" + Guid.NewGuid().ToString("N");
            var recorder = new Recorder();
            Ui.Run(() =>
            {
                Ui.Client.QueueRequest(new WildcatCreateFolderRequest(top.Id, name, recorder));
                // The cancel comes inside the same call as the queuing, so the test expects it to
                // land before the request goes out.
                recorder.CancelRequest();
                return true;
            });
            Assert.Equal("canceled", recorder.Wait());
            // The pause leaves time for a request that did go out to create the folder, so its
            // absence below shows it was never sent.
            Task.Delay(300).Wait();
            Assert.DoesNotContain(Env.Direct<List<WildcatFolder>>(new WildcatGetFolderListRequest(top.Id)), f => f.Name == name);
        }

        [Fact]
        public void ARequestRefusedInTransportIsResentUntilItsAttemptsRunOut()
        {
            // The server is disposed right after connecting, so later requests to its URL meet a
            // refused connection.
            using (var server = new StandIn())
            {
                Env.Connect(url: server.Url);
            }
            Ui.Run(() =>
            {
                // With two resend attempts, the events expected below are two failures marked
                // retrying followed by one final failure.
                Ui.Client.MaximumResendAttempts = 2;
                Ui.Client.SetRequestResendingParameters(100, false);
                return true;
            });
            try
            {
                var recorder = Env.Queue(r => new WildcatGetFolderRequest("i1", false, r));
                // A transport failure carries no server code, so the code part after "failed" is
                // empty.
                Assert.Equal(new[] { "failed  retrying", "failed  retrying", "failed " }, recorder.Events);
                var webException = Assert.IsType<WebException>(Assert.IsType<HttpRequestException>(recorder.Error.Exception).InnerException);
                Assert.Equal(WebExceptionStatus.ConnectFailure, webException.Status);
            }
            finally
            {
                // Restores the resend values the other tests expect.
                Ui.Run(() =>
                {
                    Ui.Client.MaximumResendAttempts = 5;
                    Ui.Client.SetRequestResendingParameters(2000, true);
                    return true;
                });
            }
        }

        [Fact]
        public void AnExpiredSessionLeadsToOneReconnect()
        {
            var notifications = new Notifications();
            Ui.Run(() =>
            {
                Ui.Client.WildcatClientNotifications = notifications;
                Ui.Client.SetRequestResendingParameters(100, false);
                return true;
            });
            try
            {
                // A two second session followed by a 2.5 second wait means the session has expired
                // before the two requests are queued.
                using (var server = new StandIn(sessionSeconds: 2))
                {
                    var first = Env.Connect(url: server.Url);
                    Task.Delay(2500).Wait();
                    var recorders = new[] { new Recorder(), new Recorder() };
                    Ui.Run(() => recorders.All(r => Ui.Client.QueueRequest(new WildcatGetFolderListRequest(null, false, r))));
                    Assert.All(recorders, r => Assert.Equal("completed", r.Wait()));
                    // Only the first request sees 4001 and is retried, and the notifications show
                    // one reconnect and one new session id, so both requests share a single
                    // reconnect.
                    Assert.Equal(new[] { "failed 4001 retrying", "completed" }, recorders[0].Events);
                    Assert.Equal(2, notifications.Events.Count);
                    Assert.Equal("reconnecting", notifications.Events[0]);
                    Assert.StartsWith("authenticated ", notifications.Events[1]);
                    Assert.NotEqual("authenticated " + first.MjSessionId, notifications.Events[1]);
                }

                // The restarted server gets settings with "ann-secret" swapped for "changed", so
                // it no longer accepts the secret the client connected with and reauthentication
                // fails.
                var changed = Env.WriteSettings(s => s.Replace("\"ann-secret\"", "\"changed\""));
                var restarting = new StandIn();
                Env.Connect(url: restarting.Url);
                // The first server is disposed only after the connect, freeing its port for the
                // second one.
                restarting.Dispose();
                using (new StandIn(changed, port: restarting.Port))
                {
                    var recorder = new Recorder();
                    Ui.Run(() => Ui.Client.QueueRequest(new WildcatGetFolderListRequest(null, false, recorder)));
                    Assert.True(notifications.Failed.Task.Wait(TimeSpan.FromSeconds(30)));
                    // After the failed reauthentication no further event reaches the request, so
                    // its only event is the retrying failure.
                    Assert.Equal("failed 4000 retrying", recorder.Events.Single());
                }
            }
            finally
            {
                Ui.Run(() =>
                {
                    // Unhooks the notifications so later tests do not write into this test's list.
                    Ui.Client.WildcatClientNotifications = null;
                    Ui.Client.SetRequestResendingParameters(2000, true);
                    return true;
                });
            }
        }

        [Fact]
        public void ThrottledRequestsGoOutAtLeastTheDelayApart()
        {
            // Every request gets an empty JSON object, so only the send times matter.
            using (var listener = new Listener(head => "{}"))
            {
                Env.Connect(url: listener.Url);
                Ui.Run(() =>
                {
                    Ui.Client.ThrottleRequests = true;
                    // With a 400 ms delay the assertion below asks for gaps of at least 300 ms,
                    // leaving 100 ms for timing jitter.
                    Ui.Client.ThrottlingDelay = 400;
                    return true;
                });
                try
                {
                    var recorders = Enumerable.Range(0, 3).Select(i => new Recorder()).ToList();
                    Ui.Run(() => recorders.All(r => Ui.Client.QueueRequest(new WildcatGetFileRequest("f" + recorders.IndexOf(r), r))));
                    recorders.ForEach(r => r.Wait());
                }
                finally
                {
                    Ui.Run(() => Ui.Client.ThrottleRequests = false);
                }
                // Only GET heads count, leaving out other requests such as a POST to
                // /api/authenticate.
                var times = listener.Requests.Where(r => r.Item2.StartsWith("GET")).Select(r => r.Item1).ToList();
                Assert.Equal(3, times.Count);
                // Zip pairs each time with the one before it: arrivals at 0, 410 and 820 ms give
                // gaps of 410 and 410.
                Assert.All(times.Skip(1).Zip(times, (later, earlier) => later - earlier), gap => Assert.True(gap >= TimeSpan.FromMilliseconds(300), gap.ToString()));
            }
        }

        [Fact]
        public void HeadersReachTheServerAndASlowReplyIsCanceled()
        {
            // Heads naming /slow get no reply at all, so only the request timeout set below can
            // end that request.
            using (var listener = new Listener(head => head.Contains("/slow") ? null : "{}"))
            {
                Ui.Run(() =>
                {
                    Ui.Client.CloseConnection();
                    Ui.Client.SetRequestTimeout(2);
                    Ui.Client.AddCustomHeader("X-Trace", "trace-1");
                    Ui.Client.AddCustomHeader("X-Dropped", "gone");
                    // Adding and then removing X-Dropped checks that a removed header is not sent.
                    return Ui.Client.RemoveCustomHeader("X-Dropped");
                });
                try
                {
                    Env.Connect(url: listener.Url);
                    Assert.Equal("canceled", Env.Queue(r => new WildcatGetFileRequest("slow", r)).Events.Single());
                }
                finally
                {
                    Ui.Run(() =>
                    {
                        Ui.Client.CloseConnection();
                        Ui.Client.SetRequestTimeout(100);
                        Ui.Client.ClearCustomHeaders();
                        return true;
                    });
                }
                // The head was recorded before the reply was held back, so the headers can be
                // checked even though the request was canceled.
                var head = listener.Requests.Single(r => r.Item2.StartsWith("GET /api/items/slow")).Item2;
                Assert.Contains("X-Trace: trace-1\r\n", head);
                Assert.DoesNotContain("X-Dropped", head);
                Assert.Contains("User-Agent: WildcatTests/1.0 (build-7)\r\n", head);
                Assert.Contains("Accept-Language: de-DE\r\n", head);
            }
        }

        [Fact]
        public void RequestsAreWrittenToTheRequestLog()
        {
            Env.Connect();
            var id = "logged-" + Guid.NewGuid().ToString("N");
            Env.Queue(r => new WildcatGetFileRequest(id, r));
            // Fetching an unknown id fails with NotFound, so Errors.log also gets a line for this
            // request.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"SellarioRest\Logs\");
            Assert.Contains("Sending request", File.ReadAllLines(folder + "SellarioRest.log").Single(l => l.Contains("Sending request") && l.Contains(id)));
            var error = File.ReadAllLines(folder + "Errors.log").Single(l => l.Contains(id));
            Assert.Contains("Finished processing failed request", error);
            Assert.Contains("HttpStatus = NotFound", error);
        }
    }
}
