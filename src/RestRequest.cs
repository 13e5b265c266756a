/*
 * Base class for HTTP calls. Subclasses supply the URL, the method, the body and how the response
 * is parsed. Execute picks a send path by method, builds the HttpRequestMessage, sends it through
 * the caller's HttpClient and sorts the outcome into a result object or a RestRequestError. That
 * outcome is stored in IsSuccessful, Result and RestError, along with timestamps. Most failures
 * come back as a RestRequestError task value rather than a faulted task. Static events fire around
 * each send. The static CreateLogRecord factory must be assigned before requests run, because the
 * content-creation and completion paths call it.
 */
namespace Elnerex.Wildcat.RestClient
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Elnerex.IO.Log;
    using Newtonsoft.Json.Linq;

    public abstract class RestRequest
    {
        /// <summary>
        /// Set only by CancelRequest, and only when callbacks exist.
        /// </summary>
        private bool _isRequestCancelled;

        protected RestRequest(RestRequestCallbacks callbacks)
        {
            Callbacks = callbacks;
            // Callbacks are optional; they are linked back to this request so they can refer to
            // it.
            if (Callbacks != null)
            {
                Callbacks.RestRequest = this;
            }
            MaximumResendAttempts = 0;
        }

        internal abstract string Url { get; }

        internal abstract HttpMethod HttpMethod { get; }

        internal virtual bool AllowContentLogging
        {
            get { return true; }
        }

        /// <summary>
        /// Static, so a handler receives every request of every subclass.
        /// </summary>
        public static event EventHandler<RestRequestEventArgs> OnBeforeRestRequestSent;

        public static event EventHandler<RestRequestEventArgs> OnAfterRestRequestSent;

        /// <summary>
        /// Used without a null check in SendRequestWithContent and OnResponseProcessingEnded, so it
        /// must be assigned first; other log records are built with RestRequestLogRecord directly.
        /// </summary>
        internal static Func<RestRequest, string, IRestRequestLogRecord> CreateLogRecord { get; set; }

        internal Guid? SessionId { get; set; }

        internal RestRequestCallbacks Callbacks { get; private set; }

        internal bool ThrottleRequest { get; set; }

        public int MaximumResendAttempts { get; set; }

        internal int ResendAttempts { get; set; }

        internal bool ExecutedDirectly { get; set; }

        internal Dictionary<string, string> CustomHeaders { get; set; }

        /// <summary>
        /// Removes every subscriber of both static events.
        /// </summary>
        internal static void ClearEvents()
        {
            OnBeforeRestRequestSent = null;
            OnAfterRestRequestSent = null;
        }

        /// <summary>
        /// A faulted send yields null without running PostExecute; a canceled one runs PostExecute
        /// and yields null; otherwise PostExecute runs and the send's value, which may be a
        /// RestRequestError, is returned.
        /// </summary>
        internal Task<object> Execute(HttpClient httpClient, Action<RestRequest> PostExecute)
        {
            return Execute(httpClient).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    return null;
                }
                if (t.IsCanceled)
                {
                    PostExecute(this);
                    return null;
                }

                PostExecute(this);

                return t.Result;
            });
        }

        /// <summary>
        /// Only GET, DELETE, POST and PUT are handled; GET and DELETE carry no body.
        /// </summary>
        internal Task<object> Execute(HttpClient httpClient)
        {
            if (HttpMethod == HttpMethod.Get)
            {
                return SendGetRequest(httpClient);
            }
            if (HttpMethod == HttpMethod.Delete)
            {
                return SendDeleteRequest(httpClient);
            }
            if (HttpMethod == HttpMethod.Post)
            {
                return SendPostRequest(httpClient);
            }
            if (HttpMethod == HttpMethod.Put)
            {
                return SendPutRequest(httpClient);
            }

            // Any other method gives a faulted task rather than a synchronous throw.
            return TaskUtilities.CreateTaskFromException<object>(new InvalidOperationException(), true);
        }

        public bool IsSuccessful { get; private set; }

        public object Result { get; private set; }

        public IRestRequestError RestError { get; internal set; }

        internal DateTime? RequestSentTime { get; private set; }

        internal DateTime? ResponseReceivedTime { get; private set; }

        internal DateTime? ResponseProcessedTime { get; private set; }

        internal HttpResponseMessage Response { get; private set; }

        internal HttpRequestMessage RequestMessage { get; private set; }

        /// <summary>
        /// Resets only the outcome so the instance can be executed again; timestamps and
        /// RequestMessage are left as they are.
        /// </summary>
        internal void ClearResponseResults()
        {
            Response = null;
            RestError = null;
            Result = null;
            IsSuccessful = false;
        }

        /// <summary>
        /// Custom headers go onto the message before the event fires, so handlers see them. An
        /// exception from Headers.Add, for instance for a content-header name, reaches
        /// SendRequestAsync's catch and becomes a faulted task.
        /// </summary>
        private void OnBeforeRequestSent()
        {
            if (CustomHeaders != null)
            {
                foreach (var customHeader in CustomHeaders)
                {
                    RequestMessage.Headers.Add(customHeader.Key, customHeader.Value);
                }
            }
            if (OnBeforeRestRequestSent != null)
            {
                OnBeforeRestRequestSent(this, this);
            }
        }

        private void OnAfterRequestSent()
        {
            if (OnAfterRestRequestSent != null)
            {
                OnAfterRestRequestSent(this, this);
            }
        }

        /// <summary>
        /// Runs only after a received response has been processed, not after transport failures or
        /// cancellation.
        /// </summary>
        private void OnResponseProcessingEnded()
        {
            if (IsSuccessful)
            {
                CreateLogRecord(this, "Finished processing request")
                    .AppendRequestData()
                    .LogInfo();
            }
            else
            {
                CreateLogRecord(this, "Finished processing failed request")
                    .AppendRequestData()
                    .AppendErrorInfo()
                    .LogError();
            }
        }

        protected virtual bool ParseErrorAsJObject
        {
            get { return false; }
        }

        protected virtual bool ProcessHttpNotFoundResponse
        {
            get { return false; }
        }

        protected virtual HttpContent CreateContent()
        {
            return null;
        }

        protected virtual Task<object> ProcessResponseAsync()
        {
            return new TaskFactory<object>().StartNew(() => null);
        }

        /// <summary>
        /// Expects the body as a string holding an integer code. For example, "42" gives code 42
        /// and "abc" gives -1. A null, empty or non-string body, such as a JObject, gives an error
        /// wrapping ArgumentNullException.
        /// </summary>
        protected virtual RestRequestError GetErrorInfo(object responseData)
        {
            string errorCode = responseData as string;
            
            if (string.IsNullOrEmpty(errorCode))
            {
                return new RestRequestError(Response.StatusCode, new ArgumentNullException("responseData"));
            }

            int parsedErrorCode;
            
            if (!int.TryParse(errorCode, out parsedErrorCode))
            {
                parsedErrorCode = -1;
            }

            return new RestRequestError(Response.StatusCode, parsedErrorCode);
        }

        private Task<object> SendGetRequest(HttpClient httpClient)
        {
            RequestMessage = new HttpRequestMessage(HttpMethod.Get, Url);
            return SendRequestAsync(httpClient);
        }

        private Task<object> SendPostRequest(HttpClient httpClient)
        {
            return SendRequestWithContent(httpClient, HttpMethod.Post);
        }

        private Task<object> SendPutRequest(HttpClient httpClient)
        {
            return SendRequestWithContent(httpClient, HttpMethod.Put);
        }

        private Task<object> SendDeleteRequest(HttpClient httpClient)
        {
            RequestMessage = new HttpRequestMessage(HttpMethod.Delete, Url);
            return SendRequestAsync(httpClient);
        }

        /// <summary>
        /// The body is built on a background task. A null content, whether thrown or returned by
        /// CreateContent, skips the send and completes with the current RestError as the value.
        /// </summary>
        private Task<object> SendRequestWithContent(HttpClient httpClient, HttpMethod method)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    CreateLogRecord(this, "Preparing content data for request")
                        .AppendRequestData()
                        .LogInfo();

                    return CreateContent();
                }
                catch (Exception exception)
                {
                    RestError = new RestRequestError(exception);

                    CreateLogRecord(this, "Failed create content for request")
                        .AppendRequestData()
                        .AppendErrorInfo()
                        .LogError();

                    CreateLogRecord(this, "Finished processing failed request")
                        .AppendRequestData()
                        .LogInfo();

                    return null;
                }
            }).ContinueWith(t =>
            {
                if (t.Result == null)
                {
                    // we are unable to prepare content for our request, log error and return
                    return TaskUtilities.CreateTaskFromObject<object>(RestError);
                }
                
                // The message is built only once content exists, so a failed CreateContent leaves
                // RequestMessage untouched.
                RequestMessage = new HttpRequestMessage(method, Url) {Content = t.Result};
                return SendRequestAsync(httpClient);
            }, TaskContinuationOptions.ExecuteSynchronously).Unwrap();
        }

        /// <summary>
        /// OnBeforeRequestSent runs first so headers and handlers act before the send.
        /// OnAfterRequestSent fires as soon as SendAsync has started, not once the response
        /// arrives. A synchronous exception anywhere here becomes a faulted task.
        /// </summary>
        private Task<object> SendRequestAsync(HttpClient httpClient)
        {
            try
            {
                OnBeforeRequestSent();
                RequestSentTime = DateTime.Now;

                new RestRequestLogRecord(this, "Sending request")
                    .AppendRequestData()
                    .LogInfo();

                Task<object> task = httpClient.SendAsync(RequestMessage).ContinueWith(t =>
                {
                    ResponseReceivedTime = DateTime.Now;
                    // A transport failure is unwrapped from the AggregateException, recorded, and
                    // returned as a value. This means the outer task succeeds with a
                    // RestRequestError.
                    if (t.IsFaulted)
                    {
                        RestRequestError error = ProcessFailedHttpRequest(t.Exception.InnerException);
                        
                        ResponseProcessedTime = DateTime.Now;
                        
                        RequestMessage.Dispose();
                        RequestMessage = null;
                        
                        return TaskUtilities.CreateTaskFromObject<object>(error);
                    }
                    if (t.IsCanceled)
                    {
                        new RestRequestLogRecord(this, "Request task was canceled, request")
                            .AppendRequestData()
                            .LogInfo();

                        RequestMessage.Dispose();
                        RequestMessage = null;
                        // Records that the send itself was canceled, which is separate from
                        // RequestCancelled; the canceled task flows through Unwrap, so the
                        // caller's task is canceled.
                        TaskCanceled = true;

                        ResponseProcessedTime = DateTime.Now;
                        return TaskUtilities.CreateCanceledTask();
                    }

                    Response = t.Result;

                    new RestRequestLogRecord(this, "Begin processing response message for request")
                        .AppendRequestData()
                        .LogInfo();

                    // The outcome is set and the response disposed before the completion log, so
                    // that log reflects IsSuccessful.
                    return ProcessResponseMessageAsync().ContinueWith(t1 =>
                    {
                        PostProcessResponseMessage(t1.Result);
                        ResponseProcessedTime = DateTime.Now;
                        OnResponseProcessingEnded();
                        return t1.Result;
                    });
                }).Unwrap();
                OnAfterRequestSent();
                return task;
            }
            catch (Exception ex)
            {
                return TaskUtilities.CreateTaskFromException<object>(ex, true);
            }
        }

        /// <summary>
        /// Only status 200 is parsed as success; 201, 204 and every other status take the error
        /// path. A 404 skips reading the body unless the subclass opts in, giving code -1.
        /// </summary>
        private Task<object> ProcessResponseMessageAsync()
        {
            if (Response.StatusCode == HttpStatusCode.NotFound && !ProcessHttpNotFoundResponse)
            {
                return TaskUtilities.CreateTaskFromObject<object>(new RestRequestError(HttpStatusCode.NotFound, -1));
            }

            if (Response.StatusCode == HttpStatusCode.OK)
            {
                return ProcessResponseAsync().ContinueWith(t =>
                {
                    // A parse failure becomes a RestRequestError value rather than a faulted task.
                    if (t.IsFaulted)
                    {
                        return new RestRequestError(t.Exception.InnerException);
                    }

                    return t.Result;
                });
            }

            return ProcessResponseErrorAsync().ContinueWith(t => (object) t.Result);
        }

        private RestRequestError ProcessFailedHttpRequest(Exception exception)
        {
            // Keeps the HttpRequestException itself, so readers find its cause (e.g. the
            // WebException) as the error's InnerException.
            var error = new RestRequestError(exception);

            // This path never reaches PostProcessResponseMessage, so the outcome is set here.
            IsSuccessful = false;
            RestError = error;

            new RestRequestLogRecord(this, "Failure info for request")
                .AppendRequestData()
                .AppendErrorInfo()
                .LogInfo();

            return error;
        }

        /// <summary>
        /// Any RestRequestError instance means failure; every other value, null included, counts as
        /// success and becomes Result.
        /// </summary>
        private void PostProcessResponseMessage(object result)
        {
            var error = result as RestRequestError;

            if (error != null)
            {
                IsSuccessful = false;
                RestError = error;
            }
            else
            {
                IsSuccessful = true;
                Result = result;
            }

            if (ExecutedDirectly || IsSuccessful)
            {
                // only dispose of the request if we were successful or were executed directly,
                // otherwise we need to keep it around in case of failure and we need to do another
                // request to properly handle the failure
                Response.RequestMessage.Dispose();
            }

            // The response is always disposed, so everything needed from it must already be in
            // Result or RestError.
            Response.Dispose();
        }

        /// <summary>
        /// Reads the error body as a JObject or as a string, depending on ParseErrorAsJObject. A
        /// read failure becomes an error from the exception; otherwise GetErrorInfo decides.
        /// </summary>
        private Task<RestRequestError> ProcessResponseErrorAsync()
        {
            Task readErrorInfoTask;
            if (ParseErrorAsJObject)
            {
                readErrorInfoTask = Response.Content.ReadAsJObjectAsync();
            }
            else
            {
                readErrorInfoTask = Response.Content.ReadAsStringAsync();
            }

            return readErrorInfoTask.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    return new RestRequestError(t.Exception.InnerException);
                }

                object responseData;
                // The cast relies on ParseErrorAsJObject returning the same value it did when the
                // read task was chosen.
                if (ParseErrorAsJObject)
                {
                    responseData = ((Task<JObject>)readErrorInfoTask).Result;
                }
                else
                {
                    responseData = ((Task<string>)readErrorInfoTask).Result;
                }
                return GetErrorInfo(responseData);
            });
        }

        internal bool TaskCanceled { get; private set; }

        internal bool RequestCancelled
        {
            get { return _isRequestCancelled; }
        }

        /// <summary>
        /// Without callbacks this does nothing, not even set the flag.
        /// </summary>
        internal void CancelRequest()
        {
            if (Callbacks != null)
            {
                _isRequestCancelled = true;
                new RestRequestLogRecord(this, "Processed cancellation for request")
                    .AppendRequestData()
                    .LogInfo();
                Callbacks.OnRequestCanceled(false);
            }
        }

        /// <summary>
        /// Calls to this method are kept only in builds of calling code that define the DEBUG
        /// symbol.
        /// </summary>
        [Conditional("DEBUG")]
        public void VerifyFailedRequestState()
        {
        }
    }
}
