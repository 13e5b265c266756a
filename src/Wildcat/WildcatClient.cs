using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	public sealed class WildcatClient : RestClient
	{
        /// <summary>
        /// Single shared instance handed out by GetRestClient; the constructor is private, so every
        /// caller shares this session, its credentials and its queues.
        /// </summary>
        private static readonly WildcatClient _wildcatClient = new WildcatClient();
		/// <summary>
		/// Kept after connecting so Reconnect can send a fresh connect request without asking the
		/// caller again.
		/// </summary>
		private string _userId;
		private string _password;
        /// <summary>
        /// Requests rejected for an invalid session id wait here until a connect succeeds; they are
        /// re-queued in order and then the list is cleared.
        /// </summary>
        private readonly RequestQueue _requestsWaitingForNewSessionId = new RequestQueue();

		/// <summary>
		/// Prevent a default instance of the <see cref="WildcatClient"/> class from being created.
		/// </summary>
		private WildcatClient()
		{
			// Copied onto every request except connect and disconnect in OnBeforeRequestQueued, so
			// changing it only affects requests queued afterwards.
			MaximumResendAttempts = 5;
		}

		/// <summary>
		/// The maximum number of times a failed request will resent.
		/// </summary>
		/// <example>
		/// You might want to increase this number if you have an unreliable network connection.
		/// </example>
		public int MaximumResendAttempts { get; set; }

		/// <summary>
		/// The callbacks used to communicate with the consumer
		/// </summary>
		public IWildcatClientNotifications WildcatClientNotifications { get; set; }

		/// <summary>
		/// Indicates the client is reconnecting the session
		/// </summary>
		internal bool Reconnecting { get; private set; }

		/// <summary>Returns a shared instance of <see cref="WildcatClient"/></summary>
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Intent is that this is a GetInstance() method.")]
		public static WildcatClient GetRestClient()
		{
			return _wildcatClient;
		}

		/// <summary>Indicates that the client is currently connected to the Wildcat server.</summary>
		public bool Connected { get; private set; }

		/// <summary>
		/// Creates a Wildcat connection
		/// </summary>
		/// <param name="userId">The user id. Typically the user's email</param>
		/// <param name="password">The user's password.</param>
		/// <param name="settings">A set of configuration properties that affect the connection.</param>
		/// <returns>A <see cref="Task"/> that can be used to control and examine the results of the request, or NULL if the connection could not be prepared.</returns>
		public Task<object> Connect(string userId, string password, WildcatConnectionSettings settings)
		{
			// Any failure while preparing (bad settings, no HttpClient, certificate errors) is
			// swallowed and reported as a null task rather than an exception.
			try
			{
				PrepareToConnect(userId, password, settings);
				var request = new WildcatConnectRequest(_userId, _password);
				return ExecuteRequest(request);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Creates a Wildcat connection
		/// </summary>
		/// <param name="userId">The user id. Typically the user's email</param>
		/// <param name="password">The user's password.</param>
		/// <param name="settings">A set of configuration properties that affect the connection.</param>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request</param>
		/// <returns>True or false indicating if the request was queued</returns>
		public bool QueueConnectRequest(string userId, string password, WildcatConnectionSettings settings, RestRequestCallbacks callbacks)
		{
			try
			{
				// Drops everything still pending from the previous session, including requests
				// parked for a new session id, so nothing old is sent with the new credentials.
				ClearRequestQueues();
			    _requestsWaitingForNewSessionId.Clear();
                PrepareToConnect(userId, password, settings);
				var request = new WildcatConnectRequest(_userId, _password, callbacks);
				return QueueRequest(request);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Ends the current Wildcat connection.
		/// </summary>
		/// <returns>A <see cref="Task"/> that can be used to control and examine the results of the request.</returns>
		public Task<object> Disconnect()
		{
			var request = new WildcatDisconnectRequest();
			return ExecuteRequest(request);
		}

		/// <summary>
		/// Terminates the connection without notifying the server.
		/// </summary>
		public void CloseConnection()
		{
			Terminate();
		}

		/// <summary>
		/// Disconnects from the Wildcat Server
		/// </summary>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request</param>
		/// <returns>True or false indicating if the request was queued</returns>
		public bool QueueDisconnectRequest(RestRequestCallbacks callbacks)
		{
			// Without a connection there is no session to end, so nothing is queued and false is
			// returned.
			if (!Connected)
			{
				return false;
			}
			var request = new WildcatDisconnectRequest(callbacks);
			return QueueRequest(request);
		}

        /// <summary>
        /// The server has rejected our Session ID, so we need to get a new one.
        /// </summary>
        internal bool Reconnect()
        {
            // Only one reconnect may be in flight; a second caller gets false and its requests
            // simply join the waiting list.
            if (Reconnecting)
            {
                return false;
            }
            // Set before the connect request is queued so CanSendRequestNow holds back every other
            // request from this point on.
            Reconnecting = true;
            if (WildcatClientNotifications != null)
            {
                WildcatClientNotifications.OnReconnecting();
            }
            new LogRecord().Initialize("Sending reconnect request").LogInfo();
            // Uses empty callbacks because this connect is internal; the consumer hears about it
            // only through WildcatClientNotifications.
            var request = new WildcatConnectRequest(_userId, _password, new RestRequestCallbacks());
            QueueRequest(request);
            return true;
        }

        /// <summary>
        /// Re-queues the parked requests directly through QueueManager, bypassing QueueRequest, so
        /// OnBeforeRequestQueued is not run on them again.
        /// </summary>
        private void SendRequestsWaitingForNewSessionId()
        {
            foreach (var request in _requestsWaitingForNewSessionId)
            {
                QueueManager.QueueRequest(request);
            }
            _requestsWaitingForNewSessionId.Clear();
        }

        private void PrepareToConnect(string userId, string password, WildcatConnectionSettings settings)
		{
			// if we are currently connected, kill the connection without notifying the server
			// we are going to create a new one.
			Terminate();

			// if the settings are not valid, bail.
			if (settings == null || !settings.Verify())
			{
				throw new ArgumentException("Invalid connection settings");
			}
			_userId = userId;
			_password = password;
			// Initialize must precede the certificate and header setup, which need the HttpClient
			// it creates.
			Initialize(settings.Url);
			if (HttpClient == null)
			{
				throw new NullReferenceException("HttpClient object is null");
			}
			SetCertificate(settings.CertificatePath, settings.CertificatePassword);
			SetHeaders(settings.ProductName, settings.Version, settings.ProductComment, settings.AcceptLanguageString);
		}

		/// <summary>Indicates if this request should be resent after it failed.</summary>
		/// <param name="request">The request</param>
		/// <param name="isInvalidSessionIdFailure">Indicates if the failure was due to an invalid session id</param>
		/// <returns>True or false indcating if a resend should be attempted</returns>
		private static bool ShouldRequestBeResentAfterFailure(RestRequest request, bool isInvalidSessionIdFailure)
		{
			// A resend needs attempts left and either a retryable transport failure, an invalid
			// session id on an ordinary request, or no server response that is not 403 or 404.
			var resend = false;
			var restError = request.RestError;
			if (request.ResendAttempts < request.MaximumResendAttempts)
			{
				// If we have client exception that resulted in the error, and if that client exception (read: WebException)
				// indicates that we should resend the request, do so.
				if (restError.Exception != null)
				{
					var innerException = restError.Exception.InnerException;
					// Only timeouts and WebExceptions that permit resending are retried; any other
					// client exception fails at once.
					if (innerException is TimeoutException || (innerException is WebException && ((WebException)innerException).AllowResendingRequests()))
					{
						resend = true;
					}
				}
				else
				{
					var wildcatStatusCode = restError.RestErrorCode;
					var httpStatusCode = restError.HttpStatusCode;

					if (isInvalidSessionIdFailure)
					{
                        // Do not resend if we just sent a connect or disconnect request that failed with an invalid session id
					    resend = !(request is WildcatConnectRequest || request is WildcatDisconnectRequest);
					}
                    else if (wildcatStatusCode == -1               // Nothing was returned from the server, probably due to network trouble
                        && (httpStatusCode != HttpStatusCode.Forbidden   // Bad certificate
                        && httpStatusCode != HttpStatusCode.NotFound))   // Bad URI from request, so avoid retry since it would keep failing for same reason.
					{
                        resend = true;
					}
				}
			}
			// Responses that are not returned to callers must be cleaned up manually.
			if (!resend && request.Response != null)
			{
				// When a request is not resent its response is not handed back for reuse, so its
				// request message is disposed here.
				request.Response.RequestMessage.Dispose();
			}
			return resend;
		}

		internal override void Terminate()
		{
			// Cleared before the base teardown so no code observing Connected sees true on a dead
			// session.
			Connected = false;
			base.Terminate();
		}

		/// <summary>Process resend or notification for a failed request. This is called on the INPUT thread.</summary>
		/// <param name="callbacks">Client supplied methods that will be called to notify the caller of the results of the request.</param>
		internal override void ProcessFailedRequest(RestRequestCallbacks callbacks)
		{
			var request = callbacks.RestRequest;
			var restError = request.RestError;
            // Both values may be null; a null code never matches any of the listed session codes.
            var isInvalidSessionIdFailure = IsInvalidSessionIdFailure(restError.HttpStatusCode, restError.RestErrorCode);

			if (!ShouldRequestBeResentAfterFailure(request, isInvalidSessionIdFailure))
			{
				// An error condition was encountered, but the request should not be resent.
				// Call back to the user to tell them about the error.
				PostCallback(_ => callbacks.OnRequestFailed(restError, false));
				return;
			}

            // We are about resend the request. First clear out the failed response result.
		    bool retrying = false;
            // Cloned because ClearResponseResults below wipes the request's own error before the
            // callback runs.
            var errorClone = new RestRequestError(restError);
			request.ClearResponseResults();
		    try
		    {
                if (isInvalidSessionIdFailure)
                {
                    new RestRequestLogRecord(request, "Invalid session Id detected for request")
                        .AppendRequestData().Append("Adding request to the queue of requests waiting for a new session id", true).LogInfo();
                    // A request already waiting is not counted or added twice; retrying then stays
                    // false for this failure.
                    if (!_requestsWaitingForNewSessionId.Contains(request))
                    {
                        // Counted on entry to the waiting list, so each invalid-session failure
                        // uses one of MaximumResendAttempts.
                        request.ResendAttempts++;
                        _requestsWaitingForNewSessionId.AddItem(request);
                        if (!Reconnecting)
                        {
                            // The first invalid-session failure starts the reconnect; later ones
                            // only join the waiting list.
                            Reconnect();
                        }
                        retrying = true;
                    }
                }
                else
                {
                    new RestRequestLogRecord(request, "Adding failed request to input queue").AppendRequestData().LogInfo();
                    retrying = QueueManager.QueueRequest(request);
                    if (retrying)
                    {
                        // Counted only when the queue accepted the request, so a refused queue
                        // does not use up an attempt.
                        request.ResendAttempts++;
                    }
                }
		    }
		    finally
		    {
		        // Runs in finally so the caller is always told of the failure, with retrying false
		        // if re-queuing threw or was refused.
		        PostCallback(_ => callbacks.OnRequestFailed(errorClone, retrying));
            }
		}

		/// <summary>Called when the request has ended all processing and no new activity will occur.</summary>
		/// <param name="request">The request that has ended processing</param>
		internal override void OnRequestProsessingEnded(RestRequest request)
		{
		    var requestSessionId = request.SessionId;
		    // Results from a request sent under an older or missing session id are ignored, so
		    // stale responses cannot change connection state.
		    if (requestSessionId == null || requestSessionId != SessionId)
		    {
		        return;
		    }
            base.OnRequestProsessingEnded(request);
			var disconnectRequest = request as WildcatDisconnectRequest;
			if (disconnectRequest != null)
			{
				OnDisconnectRequestProcessingEnded(disconnectRequest);
				return;
			}
			var connectRequest = request as WildcatConnectRequest;
			if (connectRequest != null)
			{
				OnConnectRequestProcessingEnded(connectRequest);
			}
		}

		/// <summary>Allows a derived class to configure a request prior to it being enqueued</summary>
		/// <param name="request">The request</param>
		internal override void OnBeforeRequestQueued(RestRequest request)
		{
            if (request is WildcatConnectRequest)
            {
                // Sending must be resumed for a connect, otherwise a connect queued after a
                // suspension could never leave the queue.
                QueueManager.ResumeSendingRequests();
            }
            else if (!(request is WildcatDisconnectRequest))
            {
                // Connect and disconnect keep their own resend limit instead of the client-wide
                // value.
                request.MaximumResendAttempts = MaximumResendAttempts;
            }
			request.ThrottleRequest = true;
		}

		internal override void OnAfterRequestSent(RestRequest request)
		{
			if (request is WildcatConnectRequest)
			{
				// Everything else is held back until the connect finishes;
				// OnConnectRequestProcessingEnded resumes sending on success.
				QueueManager.SuspendSendingRequests();
			}
		}

		internal override bool CanSendRequestNow(RestRequest request)
		{
			// Do not send any request except a connect request if we are trying to re-connect.
			if (Reconnecting && !(request is WildcatConnectRequest))
			{
				return false;
			}
			return base.CanSendRequestNow(request);
		}

		/// <summary>Called when a disconnect request has ended processing and no new activity will occur.</summary>
		/// <param name="request">The request that has ended processing</param>
		private void OnDisconnectRequestProcessingEnded(WildcatDisconnectRequest request)
		{
			// After a disconnect, all pending and parked requests are dropped along with the
			// session.
			Connected = false;
            ClearRequestQueues();
		    _requestsWaitingForNewSessionId.Clear();
			Terminate();
		}

		/// <summary>Called when a connect request has ended processing and no new activity will occur.</summary>
		/// <param name="request">The request that has ended processing</param>
		private void OnConnectRequestProcessingEnded(WildcatConnectRequest request)
		{
			if (request.IsSuccessful)
			{
				Connected = true;
                // Resumed before the parked requests are re-queued so they can be sent with the
                // new session id.
                QueueManager.ResumeSendingRequests();
                if (Reconnecting)
                {
                    Reconnecting = false;
			        if (WildcatClientNotifications != null)
			        {
                        var responseData = request.Result as WildcatConnectResponseData;
			            if (responseData != null)
			            {
                            // Hands the consumer the new session id only after a reconnect, not
                            // after the first connect.
                            WildcatClientNotifications.OnAuthenticated(responseData.MjSessionId);
			            }
			        }
                }
                SendRequestsWaitingForNewSessionId();
			}
			else            // connect request failed
			{
                if (Reconnecting && WildcatClientNotifications != null)
                {
					WildcatClientNotifications.OnFailedToReauthenticate();
                }
                Reconnecting = false;
				// On failure the waiting list is not flushed; its requests stay parked until the
				// next connect clears or sends them.
				Terminate();
			}
		}

        /// <summary>
        /// Assesses an HTTP response and determines if it indicates that the cached session id is no longer valid, in which case a new one may need to be acquired
        /// </summary>
        private static bool IsInvalidSessionIdFailure(HttpStatusCode? httpStatusCode, int? wildcatStatusCode)
        {
            // The server error codes treated as an expired or rejected session; any other code, or
            // null, is not.
            return wildcatStatusCode == 4000 || wildcatStatusCode == 4001 || wildcatStatusCode == 10033 || wildcatStatusCode == 10054 || wildcatStatusCode == 30007 || wildcatStatusCode == 30001 || wildcatStatusCode == 30005 || wildcatStatusCode == 30008;
        }
	}
}
