/*
 * Base client that owns one HttpClient session and sends requests either through the shared queue
 * or directly. The constructor registers a queue manager with the process-wide sender, which later
 * calls CanSendRequestNow and SendRequest. Each completion is posted to the Windows Forms context
 * and handled by OnRequestProsessingEnded, which removes the request from the queues and invokes a
 * callback. Initialize starts a session with a new client and a new session id, and Terminate ends
 * it; completions stamped with an older id are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Elnerex.Wildcat.RestClient
{
    public abstract class RestClient
    {
        /// <summary>
        /// Resend delays are in milliseconds; with adaptive delay on, later attempts wait longer
        /// (see IsItTimeToResendRequest).
        /// </summary>
        private bool _useAdaptiveResendDelay = true;
        private int _baseResendDelayInterval = 2000;
        private readonly Dictionary<string, string> _customHeaders = new Dictionary<string, string>();
        private RestRequestHandler _webRequestHandler;
        /// <summary>
        /// Both timeouts are kept in seconds, so values set before Initialize can be applied when
        /// the client and handler are created.
        /// </summary>
        private int _requestTimeout;
        private int _readWriteTimeout;

        protected RestClient()
        {
            // The queue manager calls back into this instance to check readiness and to send,
            // while the singleton sender controls the timing.
            QueueManager = new RequestQueueManager(CanSendRequestNow, SendRequest);
            RequestSender.GetRequestSender().RegisterQueueManager(QueueManager);
            // Installs the Windows Forms context on the constructing thread if that thread has
            // none.
            RestSyncronizationContext.SetSynchronizationContext();
        }

        /// <summary>
        /// Decides only whether a send is timestamped for throttling; whether a request waits is
        /// set per request by its ThrottleRequest flag.
        /// </summary>
        public bool ThrottleRequests { get; set; }
        /// <summary>
        /// In milliseconds, and stored on the queue manager, where SendNextBatch compares it with
        /// the time since the last throttled send.
        /// </summary>
        public int ThrottlingDelay { get { return QueueManager.ThrottlingDelay; } set { QueueManager.ThrottlingDelay = value; } }

        protected RequestQueueManager QueueManager { get; private set; }

        protected HttpClient HttpClient { get; private set; }
        internal Guid SessionId { get; private set; }

        public void SetRequestTimeout(int seconds)
        {
            // Zero and negative values are ignored, leaving any earlier timeout in place.
            if(seconds > 0)
            {
                _requestTimeout = seconds;
                if(HttpClient != null)
                {
                    HttpClient.Timeout = new TimeSpan(0, 0, _requestTimeout);
                }
            }
        }

        public void SetReadWriteTimeout(int seconds)
        {
            if (seconds > 0)
            {
                _readWriteTimeout = seconds;
                if (_webRequestHandler != null)
                {
                    // The handler takes milliseconds, so 30 seconds becomes 30000.
                    _webRequestHandler.ReadWriteTimeout = 1000*seconds;
                }
            }
        }

        public void SetRequestResendingParameters(int baseDelay, bool adaptiveDelay)
        {
            _baseResendDelayInterval = baseDelay;
            _useAdaptiveResendDelay = adaptiveDelay;
        }

        /// <summary>
        /// The sender is shared, so this changes batching for every client in the process.
        /// </summary>
        public void ConfigureRestQueue(int batchSize, int interval)
        {
            RequestSender.GetRequestSender().ConfigureRestQueue(batchSize, interval);
        }

        public void AddCustomHeader(string name, string value)
        {
            _customHeaders[name] = value;
        }

        public bool RemoveCustomHeader(string name)
        {
            return _customHeaders.Remove(name);
        }

        public bool HasCustomHeader(string name)
        {
            return _customHeaders.ContainsKey(name);
        }

        public string GetCustomHeader(string name)
        {
            // Throws KeyNotFoundException for an unknown name; call HasCustomHeader first to
            // check.
            return _customHeaders[name];
        }

        public void ClearCustomHeaders()
        {
            _customHeaders.Clear();
        }

        public bool QueueRequest(RestRequest request)
        {
            // Runs first, so the custom headers are attached even to a request that is then
            // refused.
            OnBeforeRequestQueued(request);
            var callbacks = request.Callbacks;
            // A request without a callbacks object is never queued, and the method returns false.
            if (callbacks != null)
            {
                new RestRequestLogRecord(request, "Queuing request")
                    .AppendRequestData().LogInfo();

                // The session id lets OnRequestProsessingEnded ignore this request if it finishes
                // after a new session has started.
                request.SessionId = SessionId;
                return QueueManager.QueueRequest(request);
            }
            return false;
        }

        public Task<object> ExecuteRequest(RestRequest request)
        {
            // Marking the request as direct keeps the end handler away from the queues, which this
            // request never entered.
            request.ExecutedDirectly = true;
            request.SessionId = SessionId;
            var task = request.Execute(HttpClient);
            // The continuation only posts the end handling to the Windows Forms context; the
            // caller still gets the request's own task, with its result or fault.
            task.ContinueWith(_ => RestSyncronizationContext.Post(__ => OnRequestProsessingEnded(request)), TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }

        internal virtual void Initialize(string baseUrl)
        {
            // Calling Initialize again during a live session does nothing, so a new base address
            // needs Terminate first.
            if(HttpClient == null)
            {
                // A new id per session makes completions from an earlier session fail the check in
                // OnRequestProsessingEnded.
                SessionId = Guid.NewGuid();
                _webRequestHandler = new RestRequestHandler();
                HttpClient = new HttpClient(_webRequestHandler)
                             {
                                 BaseAddress = new Uri(baseUrl)
                             };
                RestRequest.ClearEvents();
                RestRequest.CreateLogRecord = (request, header) => new RestRequestLogRecord(request, header);
                // These send events are static on RestRequest, so the handlers fire for every
                // request sent while this session is active.
                RestRequest.OnBeforeRestRequestSent += OnBeforeRequestSent; 
                RestRequest.OnAfterRestRequestSent += OnAfterRequestSent;
                LogRecord.LogWriter = new LogWriter();
                TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
                // Applies timeouts that were stored before the client existed.
                if (_requestTimeout > 0)
                {
                    SetRequestTimeout(_requestTimeout);
                }
                if (_readWriteTimeout != 0) {
                    SetReadWriteTimeout(_readWriteTimeout);
                }
            }
        }

        internal virtual void Terminate()
        {
            // While HttpClient is null, CanSendRequestNow returns false, so requests left in the
            // queues stay pending rather than being dropped.
            if(HttpClient != null)
            {
                new LogRecord()
                    .Initialize("Terminating current session")
                    .LogInfo();
                RestRequest.OnBeforeRestRequestSent -= OnBeforeRequestSent;
                RestRequest.OnAfterRestRequestSent -= OnAfterRequestSent;
                TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
                HttpClient.Dispose();
                HttpClient = null;
                _webRequestHandler = null;
            }
        }

        protected void PostCallback(SendOrPostCallback callback)
        {
            RestSyncronizationContext.Post(callback);
        }

        internal virtual void OnBeforeRequestQueued(RestRequest request)
        {
            request.CustomHeaders = _customHeaders;
        }

        /// <summary>
        /// Runs on the UI context after a queued or direct request finishes, and routes the outcome
        /// to exactly one callback.
        /// </summary>
        internal virtual void OnRequestProsessingEnded(RestRequest request)
        {
            if (request.SessionId == null || request.SessionId != SessionId)
            {
                //If the request doesn't exist anymore or it belongs to a previous session, just do nothing.
                return; 
            }
            // Direct requests never entered the queues, and after Terminate the queues are left as
            // they are.
            if (!request.ExecutedDirectly && HttpClient != null)
            {
                QueueManager.RemoveRequest(request);
            }
            var callbacks = request.Callbacks;
            if (callbacks != null)
            {
                if (request.TaskCanceled)
                {
                    //It is possible that when canceling a task the task thread could have compeleted. We still want to notify about cancellation.
                    PostCallback(_ => callbacks.OnRequestCanceled(true));
                }
                else if (request.IsSuccessful)
                {
                    PostCallback(_ => callbacks.OnRequestCompleted());
                }
                else
                {
                    // Failures go through the virtual ProcessFailedRequest, whose default posts
                    // OnRequestFailed with the request's RestError.
                    ProcessFailedRequest(callbacks);
                }
            }
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs eventArgs)
        {
            // Marking the exception as observed stops the runtime from escalating it. Handle
            // returns true for each inner exception, so all of them are logged and none is
            // rethrown.
            eventArgs.SetObserved();
            eventArgs.Exception.Handle(ex =>
                {
                    var exceptionType = ex.GetType().ToString();
                    new LogRecord()
                        .Initialize("Got unobserved task exception")
                        .Append("Exception type", exceptionType)
                        .Append("Exception message", ex.Message)
                        .LogError();
                    return true;
                });
        }

        internal void OnBeforeRequestSent(object sender, RestRequestEventArgs args)
        {
            OnBeforeRequestSent(args.Request);
        }

        internal void OnAfterRequestSent(object sender, RestRequestEventArgs args)
        {
            if (ThrottleRequests)
            {
                // Uses the same DateTime.Now clock that SendNextBatch measures against, so the
                // throttling gap is counted from this point.
                QueueManager.LastThrottledRequestSent = DateTime.Now;
            }
            OnAfterRequestSent(args.Request);
        }

        internal virtual void OnBeforeRequestSent(RestRequest request)
        {
            if(_customHeaders.Count > 0)
            {
                foreach(var pair in _customHeaders)
                {
                    // Headers are added to each outgoing message at send time.
                    // HttpRequestHeaders.Add throws for names it does not accept as request
                    // headers, such as content headers.
                    request.RequestMessage.Headers.Add(pair.Key, pair.Value);
                }
            }
        }

        internal virtual void OnAfterRequestSent(RestRequest request) { }

        /// <summary>
        /// Only the first call sets these headers; later calls leave an existing User-Agent and
        /// Accept-Language as they are. For product "App", version "1.0" and comment "beta", the
        /// header reads "App/1.0 (beta)". HttpClient must already exist, so this needs Initialize
        /// first.
        /// </summary>
        internal void SetHeaders(string product, string version, string productComment, string acceptLanguageString)
        {
            //User Agent
            if (HttpClient.DefaultRequestHeaders.UserAgent.Count == 0)
            {
                HttpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(product, version));

                if (!string.IsNullOrEmpty(productComment))
                {
                    HttpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("(" + productComment + ")"));
                }
            }
            if (HttpClient.DefaultRequestHeaders.AcceptLanguage.Count == 0)
            {
                HttpClient.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(acceptLanguageString));
            }
        }

        /// <summary>
        /// Only the first certificate is loaded, and later calls are ignored. This needs
        /// Initialize, because the handler is created there. An empty path, an empty password or a
        /// missing file is rejected with ArgumentException.
        /// </summary>
        internal void SetCertificate(string certificatePath, string certificatePassword)
        {
            if (_webRequestHandler.ClientCertificates.Count == 0)
            {
                if (string.IsNullOrEmpty(certificatePath) || !File.Exists(certificatePath) || string.IsNullOrEmpty(certificatePassword))
                {
                    throw new ArgumentException("Invalid certificate info");
                }
                X509Certificate certificate = new X509Certificate2(certificatePath, certificatePassword);
                _webRequestHandler.ClientCertificates.Add(certificate);
            }
        }

        internal virtual void ClearRequestQueues()
        {
            QueueManager.ClearQueues();
        }

        internal virtual void ProcessFailedRequest(RestRequestCallbacks callbacks)
        {
            PostCallback(_ => callbacks.OnRequestFailed(callbacks.RestRequest.RestError));
        }

        /// <summary>
        /// With no client there is no session, so nothing leaves the pending queue. First attempts
        /// go at once; resends wait for their delay.
        /// </summary>
        internal virtual bool CanSendRequestNow(RestRequest request)
        {
            if (HttpClient == null)
            {
                return false;
            }
            return request.ResendAttempts == 0 || IsItTimeToResendRequest(request);
        }

        private Task<object> SendRequest(RestRequest request)
        {
            // Completion is posted to the Windows Forms context, so OnRequestProsessingEnded and
            // the callbacks it posts run there.
            void RequestCompletedDelegate(RestRequest r) => RestSyncronizationContext.Post(_ => OnRequestProsessingEnded(r));
            return request.Execute(HttpClient, RequestCompletedDelegate);
        }

        private bool IsItTimeToResendRequest(RestRequest request)
        {
            var exponentialDelayMultiplier = 1;
            if (_useAdaptiveResendDelay && request.ResendAttempts > 1)
            {
                // For attempt n above 1, the multiplier equals 2 to the power n. With the 2000 ms
                // base, attempt 1 waits 2000 ms, attempt 2 waits 8000 ms and attempt 3 waits 16000
                // ms.
                exponentialDelayMultiplier = (2 << (request.ResendAttempts - 1));
            }
            // ResponseReceivedTime must be set once a request has been resent; a null value makes
            // this cast throw.
            var elapsed = DateTime.Now.Subtract((DateTime)request.ResponseReceivedTime).TotalMilliseconds;
            return elapsed >= exponentialDelayMultiplier * _baseResendDelayInterval;
        }

        /// <summary>
        /// Calls to this method take effect only when DEBUG is defined; the forced collection and
        /// the finalizer wait make unobserved task exceptions surface during debugging.
        /// </summary>
        [Conditional("DEBUG")]
        private static void CheckUnobservedExceptions()
        {
            // Unobserved task exceptions is our way out if anti-pattern of suppressing all possible exceptions
            // from a task even those we don't care about. This is done to prevent UnobservedTaskException 
            // from being thrown when .NET detects that exception was never observed (fixed with .NET 4.5).
            //
            // Exception can be marked as observed either by accessing some of the Task members such as Exception or IsCanceled, 
            // or awaiting the Task - all of these operations will mark Task exceptions as observed.
            //
            // Calling AcceptChanges(request) before passing request to the queue also solved the problems to some degree 
            // but it was still possible for a weird exception handling order lead to a situation when an unobserved 
            // exception was thrown. For example when an exception was thrown on a GC thread before the delegate was
            // executed it could only be handled in OnTaskCompleted.

            // Neither of the above seems to be true in .NET4.5 (Keep this just as a good sanity check) 

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
