using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;

namespace Elnerex.Wildcat.RestClient
{
    /// <summary>
    /// One HTTP call, together with its state, result or error, timing, and retry count. It is
    /// reused when a request is retried.
    /// </summary>
    public class RestRequest
    { 
        private HttpClient _httpClient;
        private bool _immediate;
        private static Func<RestRequest, string, IRestRequestLogRecord> CreateLogRecordDelegate;

        internal static Func<RestRequest, string, IRestRequestLogRecord> CreateLogRecord
        {
            set { CreateLogRecordDelegate = value; }
        }

        public static event EventHandler<RestRequestEventArgs> OnBeforeRestRequestSent;
        public static event EventHandler<RestRequestEventArgs> OnAfterRestRequestSent;

        public HttpResponseMessage Response { get; private set; }

        internal HttpRequestMessage RequestMessage { get; private set; }

        public Dictionary<string, string> CustomHeaders { get; set; }

        public bool AllowContentLogging { get; set; }

        internal RestRequestCallbacks Callbacks { get; private set; }

        private string _url;

        public string Url
        {
            get { return _url; }
            set
            {
                if(value == null)
                {
                    throw new ArgumentException("Request Url cannot be null.");
                }
                _url = value;
            }
        }

        public string HttpMethod { get; set; }

        internal IRestRequestError RestError { get; set; }

        internal object Result { get; set; }

        internal bool ExecutedDirectly { get; set; }

        internal Guid? SessionId { get; set; }

        internal bool ImageRequest { get; set; }

        internal bool ThrottleRequest { get; set; }

        internal bool FileTransferRequest { get; set; }

        public bool IsDownload { get { return !string.IsNullOrEmpty(FilePath); } }

        public string FilePath { get; set; }

        public bool TaskCanceled { get; private set; }

        internal HttpRequestData _requestData;

        internal HttpRequestData RequestData
        {
            get { return _requestData; }
            set
            {
                _requestData = value;
                if(_requestData != null)
                {
                    HttpMethod = _requestData.HttpMethod;
                }
            }
        }

        protected internal DateTime? RequestSentTime { get; private set; }

        public int ResendAttempts { get; set; }
        internal DateTime? ResponseReceivedTime { get; private set; }

        /// <summary>
        /// Success means only that no error was recorded; a request that has not run yet also
        /// counts as successful.
        /// </summary>
        internal bool IsSuccessful
        {
            get
            {
                return RestError == null;
            }
        }

        private IRestRequestLogRecord LogRecord { get; set; }

        #region "Construction"

        #region "Private construction"

    #endregion  // End of "Private construction"

    #region "Static interface"

        /// <summary>
        /// Removes all subscribers from every client, because the events are static.
        /// </summary>
        public static void ClearEvents()
        {
            OnBeforeRestRequestSent = null;
            OnAfterRestRequestSent = null;
        }

        internal static void NotifyAfterRequestSent(RestRequest request)
        {
            if(OnAfterRestRequestSent != null)
            {
                OnAfterRestRequestSent(request, request);
            }
        }

        internal static void NotifyBeforeRequestSent(RestRequest request)
        {
            if (OnBeforeRestRequestSent != null)
            {
                OnBeforeRestRequestSent(request, request);
            }            
        }

    #endregion  // End of "Static interface"

    #endregion  // End of "Construction"

    #region "Instance interface"

        public bool RequestCancelled()
        {
            if (Callbacks != null)
            {
                return Callbacks.CancellationRequested;
            }
            return false;
        }

        /// <summary>
        /// After the send and read finish, the client reference is released, then RequestCompleted
        /// runs. That delegate runs even when the request failed.
        /// </summary>
        internal Task<object> Execute(HttpClient httpClient, Action<RestRequest> RequestCompleted = null)
        {
            _httpClient = httpClient;

            // Cleared so that a retry starts without the previous response time.
            ResponseReceivedTime = null;

            var t = ForceEvaluatePostData().ContinueWith(_ =>
            {
                // Only read the response if there's an attached callback object on this request.
                if(IsSuccessful && Callbacks != null)
                {
                    ReadResponse();
                }

                _httpClient = null;

                if(RequestCompleted != null)
                {
                    RequestCompleted(this);
                }
            });

            return DecorateTask(t);
        }

        /// <summary>
        /// Only directly executed requests cancel the HTTP call. Queued ones are only flagged and
        /// skipped later.
        /// </summary>
        internal void CancelRequest()
        {
            TaskCanceled = true;
            if (ExecutedDirectly && _httpClient != null)
            {
                _httpClient.CancelPendingRequests();
                _httpClient = null;
            }
        }

        private Task<object> DecorateTask(Task t)
        {
            Task<object> decorated = null;

            // Happy path
            decorated = t.ContinueWith(decorTask =>
                                       {
                                           // When the task was cancelled, the error object is
                                           // stored in Result and RestError stays null, so the
                                           // request still counts as successful.
                                           if(decorTask.Exception != null)
                                           {
                                               if(decorTask.Exception.InnerException is TaskCanceledException)
                                               {
                                                   Result = new RestRequestError(decorTask.Exception.InnerException);
                                                   LogRecord.Append("Request task cancelled").LogInfo();
                                                   return (object) null;
                                               }
                                               RestError = new RestRequestError(decorTask.Exception);
                                               LogRecord.AppendErrorInfo().Append("and exception").LogError();
                                               // Failing on the network lowers the retry count, so
                                               // later backoff waits get shorter.
                                               if(ResendAttempts > 0)
                                               {
                                                   ResendAttempts--;
                                               }
                                               return (object) null;
                                           }

                                           // A success with no body is treated as an error; the
                                           // exception faults the returned task.
                                           if(Result == null)
                                           {
                                               const string errorMessage = "Something went very wrong. No response or result data or error of expiriened.";
                                               Trace.WriteLine(errorMessage);
                                               throw new NullReferenceException(errorMessage);
                                           }

                                           return Result;
                                       }, TaskContinuationOptions.ExecuteSynchronously);

            // Not so happy path - we need to clean up the result for cancelled task or it will still get passed to callback
            t.ContinueWith(t1 => { Result = null; }, TaskContinuationOptions.OnlyOnCanceled);

            return decorated;
        }

        internal void Immediately()
        {
            _immediate = true;
        }

        internal string GetResult()
        {
            return Result as string;
        }

        internal JObject GetResultJObject()
        {
            return Result as JObject;
        }

        internal JArray GetResultJArray()
        {
            return Result as JArray;
        }

        internal IEnumerable<JProperty> GetResultJProperty()
        {
            var jObject = GetResultJObject();
            if (jObject != null)
            {
                return jObject.Properties();
            }
            return Enumerable.Empty<JProperty>();
        }

    #region "Private methods"

        private void ReadResponse()
        {
            try
            {
                // For downloads, the body has already been streamed to FilePath, so there is
                // nothing left to read.
                if(IsDownload)
                {
                    // We have already stored everything in a file so there's nothing to read.
                    return;
                }

                if(Response == null)
                {
                    throw new InvalidOperationException("Response was not set.");
                }

                if (Response.IsSuccessStatusCode)
                {
                    EvaluateResponseContent().Wait();
                }
                else
                {
                    // Each error parser fills in the service error details from whatever body was
                    // read.
                    RestError = new RestRequestError(Response.StatusCode, null);
                    ErrorStatusAndRestCodeDataModelParser.Run(Result, RestError);
                    ErrorStatusAndRestCodeParser.Run(Result, RestError);
                   
                }
            }
            catch(Exception exc)
            {
                RestError = new RestRequestError(exc);
            }
        }

        internal JObject GetResponseContentAsJObject()
        {
            // Blocks the calling thread until the body has been read.
            return Response.Content.ReadAsJObjectAsync().Result;
        }

        private Task EvaluateResponseContent()
        {
            Debug.Assert(Response != null, "Response is null");
            // Elapsed time is logged only when both timestamps exist; RequestSentTime is assumed
            // to be set whenever ResponseReceivedTime is.
            if (ResponseReceivedTime != null)
            {
                new RestRequestLogRecord(this, "Got response").AppendRequestData()
                                                  .Append("Total time to response for request", ResponseReceivedTime.Value.Subtract(RequestSentTime.Value).TotalMilliseconds + "ms")
                                                  .LogInfo();
            }
            else
            {
                new RestRequestLogRecord(this, "Got response").AppendRequestData().LogInfo();
            }
            // Result is set only when reading completes without error or cancellation. Otherwise
            // it keeps its previous value.
            return Response.Content.ReadAsStringAsync().ContinueWith(t => Result = t.Result,
                TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);
        }

        private Task ForceEvaluatePostData()
        {
            // A download is always sent as GET, whatever HttpMethod says.
            if (RequestData is FileDownloadRequestData)
            {
                var downloader = new FileDownloader();
                return HttpClient()
                    .GetAsync(ConstructUri())
                    .ContinueWith(ProcessResponse((HttpResponseMessage message) => downloader.DownloadAsync(message.Content, FilePath)));
            }
            if (string.IsNullOrEmpty(HttpMethod))
            {
                throw new ArgumentException("HTTP Method not specified");
            }
            // The method name is matched without regard to case; an unknown method throws, and the
            // exception escapes Execute.
            switch (HttpMethod.ToUpper())
            {
                case HttpMethods.Get:
                    return HttpClient()
                        .GetAsync(ConstructUri())
                        .ContinueWith(ProcessResponse());

                case HttpMethods.Put:
                    if (FileTransferRequest)
                    {
                        return HttpClient()
                            .PutAsync(ConstructUri(), FileTransferMultiPartFormContent())
                            .ContinueWith(ProcessResponse());
                    }
                    return HttpClient()
                        .PutAsync(ConstructUri(), MultiPartFormContent())
                        .ContinueWith(ProcessResponse());

                case HttpMethods.Post:
                    return HttpClient()
                        .PostAsync(ConstructUri(), MultiPartFormContent())
                        .ContinueWith(ProcessResponse());

                case HttpMethods.Delete:
                    return HttpClient()
                        .DeleteAsync(ConstructUri())
                        .ContinueWith(ProcessResponse());
            }

            throw new ArgumentException("Unknown http method used.");
        }

        private Func<Task<HttpResponseMessage>, object> ProcessResponse(Func<HttpResponseMessage, Task<object>> additionalContinuation = null)
        {
            return t =>
            {
                // Rethrows the send's first inner error, so DecorateTask sees the real cause.
                var exception = t.Exception;
                if (exception != null && exception.InnerException != null)
                {
                    throw exception.InnerException;
                }
                Response = t.Result;
                // The returned inner task is not unwrapped, so the outer task completes before the
                // body is read or the download ends.
                return ResponseReceivedTime != null ? EvaluateResponseContent().ContinueWith(_ => additionalContinuation == null ? null : additionalContinuation(t.Result)) : additionalContinuation == null ? EvaluateResponseContent() : EvaluateResponseContent().ContinueWith(_ => additionalContinuation(t.Result));
            };
        }

        private Uri ConstructUri()
        {
            // Url must be absolute; a relative value throws here, not against BaseAddress.
            var uri = new Uri(Url);
            var dataString = RequestData == null ? string.Empty : RequestData.GetUrlEncodedFormData();
            if(!string.IsNullOrEmpty(dataString))
            {
                // The data is appended to the path, not the query, so any existing query string in
                // Url is dropped.
                var absolutePath = uri.AbsolutePath + (uri.AbsolutePath.Contains("?") ? "&" : "?") +
                                   dataString;
                var builder = new UriBuilder(uri.Scheme, uri.Host, uri.Port, absolutePath);
                uri = builder.Uri;
            }
            return uri;
        }

        private HttpContent MultiPartFormContent()
        {
            if(RequestData != null)
            {
                // The JSON parameters go in a "payload" part, and each listed file is added as a
                // "contents" part.
                var multipartFormDataContent = new MultipartFormDataContent
                                               {
                                                   {new StringContent(RequestData.GetJsonData()), "payload"}
                                               };
                RequestData.FilePaths.ForEach(multipartFormDataContent.AddFileContent);
                return multipartFormDataContent;
            }
            return new StringContent(string.Empty);
        }

        private HttpContent FileTransferMultiPartFormContent()
        {
            if (RequestData != null)
            {
                // Any other request data type gets an empty multipart body.
                var multipartUploadRequest = RequestData as MultiPartUploadRequestData;
                var byteContent = new MultipartFormDataContent();
                if (multipartUploadRequest != null)
                {
                    var filePath = multipartUploadRequest.FilePath;
                    var contentString = multipartUploadRequest.ContentToSend;
                    var requestParameters = RequestData.GetJsonData();

                    byteContent.AddStringConent(contentString, "contents");
                    byteContent.AddStringConent(requestParameters, "payload");
                    byteContent.AddFileContent(filePath);
                }
                return byteContent;
            }
            return new StringContent(string.Empty);
        }

        /// <summary>
        /// The wrapper is given this request and a callback that raises the before-send event.
        /// </summary>
        private HttpClient HttpClient()
        {
            void OnBeforeRequest() => NotifyBeforeRequestSent(this);
            return HttpClientExtensions.HttpClient(_httpClient, this, OnBeforeRequest, ImageRequest, FileTransferRequest);
        }

    #endregion  // End of "Private methods"

    #endregion  // End of "Instance interface"
    }
}
