using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elnerex.Wildcat.RestClient;
using Elnerex.Wildcat.RestClient.Wildcat;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elnerex.Wildcat.RestClient.Tests
{
    /// <summary>
    /// The client's own thread: it calls GetRestClient first and pumps messages, and the tests
    /// hand every client call to it.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Lazy runs Start once, on the first Run, so every test posts to the same thread and
        /// context.
        /// </summary>
        private static readonly Lazy<SynchronizationContext> _context = new Lazy<SynchronizationContext>(Start);

        private static SynchronizationContext Start()
        {
            // Start blocks until the new thread has set UiThreadId and context, so the first Run
            // never sees them unset.
            SynchronizationContext context = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                // GetRestClient runs on this thread before the context is read. Application.Run
                // then keeps the thread pumping messages.
                WildcatClient.GetRestClient();
                UiThreadId = Thread.CurrentThread.ManagedThreadId;
                context = SynchronizationContext.Current;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment, and the apartment must be set
            // before the thread starts.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return context;
        }

        public static int UiThreadId { get; private set; }

        public static WildcatClient Client
        {
            // Tests read this inside Ui.Run, so GetRestClient is called on the client thread.
            get { return WildcatClient.GetRestClient(); }
        }

        /// <summary>Runs a call on the client's thread and returns its value.</summary>
        public static T Run<T>(Func<T> call)
        {
            // The TaskCompletionSource carries the call's value or its exception back to the
            // waiting test thread, and Task.Result rethrows such an exception wrapped in an
            // AggregateException. If the client thread has not run the call within 30 seconds, the
            // assertion fails instead of hanging.
            var result = new TaskCompletionSource<T>();
            _context.Value.Post(_ =>
            {
                try
                {
                    result.SetResult(call());
                }
                catch (Exception exception)
                {
                    result.SetException(exception);
                }
            }, null);
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(30)), "the client thread did not answer");
            return result.Task.Result;
        }

        /// <summary>Runs a direct request on the client's thread and waits for what it returns.</summary>
        public static object Execute(Func<Task<object>> call)
        {
            // There are two waits of up to 30 seconds each. Run waits for the client thread to
            // hand back the task, and then this method waits for that task to end.
            var task = Run(call);
            Assert.True(task.Wait(TimeSpan.FromSeconds(30)), "the request did not end");
            return task.Result;
        }
    }

    /// <summary>Records what a queued request reports, and on which thread.</summary>
    internal class Recorder : RestRequestCallbacks
    {
        /// <summary>
        /// Only the first final callback sets this; TrySetResult leaves it unchanged on any later
        /// one.
        /// </summary>
        private readonly TaskCompletionSource<string> _ended = new TaskCompletionSource<string>();

        public List<string> Events { get; } = new List<string>();

        public IRestRequestError Error { get; private set; }

        /// <summary>
        /// Starts true and is ANDed on every callback, so one callback on another thread makes it
        /// false for good. With no callbacks at all it stays true.
        /// </summary>
        public bool OnClientThread { get; private set; } = true;

        public override void OnRequestCompleted()
        {
            Note("completed", true);
        }

        public override void OnRequestCanceled(bool taskWasCanceled = false)
        {
            Note("canceled", true);
        }

        public override void OnRequestFailed(IRestRequestError restError, bool retrying = false)
        {
            Error = restError;
            // A failure that will be retried is recorded but is not final. For example, code 4010
            // with retrying adds "failed 4010 retrying", and Wait keeps waiting for a later final
            // callback.
            Note("failed " + restError.RestErrorCode + (retrying ? " retrying" : ""), !retrying);
        }

        private void Note(string what, bool final)
        {
            OnClientThread &= Thread.CurrentThread.ManagedThreadId == Ui.UiThreadId;
            Events.Add(what);
            if (final)
            {
                _ended.TrySetResult(what);
            }
        }

        /// <summary>Waits for the final callback and returns it.</summary>
        public string Wait(int seconds = 30)
        {
            // On timeout, the message lists every event seen so far. Once the request has ended,
            // each call returns the same first final result.
            Assert.True(_ended.Task.Wait(TimeSpan.FromSeconds(seconds)), "no final callback; seen: " + string.Join(", ", Events));
            return _ended.Task.Result;
        }
    }

    /// <summary>A stand-in server process of stubs/WildcatServer on a free loopback port.</summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process _process;

        public StandIn(string settingsPath = null, int sessionSeconds = 0, int port = 0)
        {
            // Port 0 picks a free loopback port through FreePort. sessionSeconds is passed to the
            // server unchanged.
            Port = port == 0 ? FreePort() : port;
            var server = Path.Combine(Env.Root, "stubs", "WildcatServer", "bin", "Debug", "net10.0", "WildcatServer.dll");
            var arguments = "\"" + server + "\" --port " + Port + " --session-seconds " + sessionSeconds;
            if (settingsPath != null)
            {
                arguments += " --settings \"" + settingsPath + "\"";
            }
            _process = Process.Start(new ProcessStartInfo("dotnet", arguments) { UseShellExecute = false });
            // Polls until a TCP connection succeeds. Attempts 0 to 299 sleep 100 ms after failing;
            // the failure of attempt 300 makes the filter false, so the SocketException leaves the
            // constructor after about 30 seconds.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        break;
                    }
                }
                catch (SocketException) when (attempt < 300)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public static int FreePort()
        {
            // Binding port 0 lets the system pick an unused port, which is released again before
            // the number is returned.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kills the server only while it still runs, then waits for it to exit, so a second
            // Dispose does nothing.
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
        }
    }

    /// <summary>What the tests share: the stand-in server, a client certificate and settings.</summary>
    internal static class Env
    {
        public const string CertificatePassword = "cert-pass";
        public const string Ann = "ann@example.com";
        public const string AnnPassword = "ann-secret";

        /// <summary>
        /// These fields are set in this order when Env is first used: Root, then the certificate,
        /// then the shared server, whose constructor blocks until the server listens.
        /// </summary>
        public static readonly string Root = FindRoot();
        public static readonly string CertificatePath = CreateCertificate();
        public static readonly StandIn Server = new StandIn();

        static Env()
        {
            // The shared server is killed when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Server.Dispose();
        }

        private static string FindRoot()
        {
            // Walks up from the test assembly's folder to the first folder that holds the solution
            // file. If no folder has it, Parent becomes null and the loop throws.
            var folder = new DirectoryInfo(Path.GetDirectoryName(typeof(Env).Assembly.Location));
            while (!File.Exists(Path.Combine(folder.FullName, "Elnerex.Wildcat.RestClient.slnx")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }

        private static string CreateCertificate()
        {
            // Each test run gets a new temporary folder for the key, the certificate and the .p12
            // file, and WriteSettings also writes its files there.
            var folder = Path.Combine(Path.GetTempPath(), "wildcat-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Makes a self-signed RSA 2048 certificate that is valid for two days; -nodes leaves
            // the private key unencrypted.
            OpenSsl(folder, "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=wildcat-test -keyout key.pem -out cert.pem");
            // Exports the key and certificate as PKCS#12 using OpenSSL's legacy algorithms,
            // protected by CertificatePassword, which Settings hands to the client.
            OpenSsl(folder, "pkcs12 -export -legacy -in cert.pem -inkey key.pem -out client.p12 -passout pass:" + CertificatePassword);
            return Path.Combine(folder, "client.p12");
        }

        private static void OpenSsl(string folder, string arguments)
        {
            var info = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                // Standard error is read to its end before WaitForExit, so a full pipe cannot
                // block openssl. A nonzero exit code fails the calling test.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>Writes a changed copy of the stand-in's settings file and returns its path.</summary>
        public static string WriteSettings(Func<string, string> change)
        {
            // change receives the whole text of stubs/WildcatServer/settings.json. The result goes
            // to a new file with a random name, whose path is meant for a StandIn.
            var path = Path.Combine(Path.GetDirectoryName(CertificatePath), Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, change(File.ReadAllText(Path.Combine(Root, "stubs", "WildcatServer", "settings.json"))));
            return path;
        }

        /// <summary>
        /// Each call builds a new object, so a test may change its own copy. A null url means the
        /// shared server.
        /// </summary>
        public static WildcatConnectionSettings Settings(string url = null)
        {
            return new WildcatConnectionSettings
            {
                Url = url ?? Server.Url,
                CertificatePath = CertificatePath,
                CertificatePassword = CertificatePassword,
                ProductName = "WildcatTests",
                Version = "1.0",
                ProductComment = "build-7",
                AcceptLanguageString = "de-DE"
            };
        }

        /// <summary>Signs in with a queued connect and returns the connect reply.</summary>
        public static WildcatConnectResponseData Connect(string user = Ann, string password = AnnPassword, string url = null)
        {
            // By default this signs Ann in to the shared server, while url points it at another
            // one. The reply is the Recorder's Result after a completed callback.
            var recorder = new Recorder();
            Assert.True(Ui.Run(() => Ui.Client.QueueConnectRequest(user, password, Settings(url), recorder)));
            Assert.Equal("completed", recorder.Wait());
            return Assert.IsType<WildcatConnectResponseData>(recorder.Result);
        }

        /// <summary>Signs in and returns the folder at the top of Ann's account.</summary>
        public static WildcatFolder TopFolder()
        {
            // Connects afresh on every call. The folder list with no parent must hold exactly one
            // folder, Ann's top folder.
            Connect();
            var top = Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatGetFolderListRequest(null)));
            return Assert.Single(Assert.IsType<List<WildcatFolder>>(top));
        }

        /// <summary>Creates a folder with a name of its own inside the top folder.</summary>
        public static WildcatFolder NewFolder(string prefix)
        {
            var top = TopFolder();
            // The name is the prefix, a dash and six hex digits of a new GUID, such as "x-3f9a1c",
            // so names differ from call to call on the shared server.
            var created = Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatCreateFolderRequest(top.Id, prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 6))));
            return Assert.IsType<WildcatFolder>(created);
        }

        public static T Direct<T>(RestRequest request)
        {
            // Fails the test unless the direct request ends with a T. T may be the converted
            // result or a RestRequestError.
            return Assert.IsType<T>(Ui.Execute(() => Ui.Client.ExecuteRequest(request)));
        }

        /// <summary>Queues a request with a recorder and waits for its final callback.</summary>
        public static Recorder Queue(Func<Recorder, RestRequest> create)
        {
            // create receives the recorder so it can be handed to the request. Checking which
            // final callback ended the request is left to the caller, and a second Wait returns
            // the same result.
            var recorder = new Recorder();
            Assert.True(Ui.Run(() => Ui.Client.QueueRequest(create(recorder))));
            recorder.Wait();
            return recorder;
        }
    }
}
