namespace Elnerex.Wildcat.RestClient
{
    /// <summary>
    /// Contains callbacks that a RestRequest will invoke either when the request is completed 
    /// or when the request fails.
    /// </summary>
    public class RestRequestCallbacks
    {
        /// <summary>
        /// Cancellation is only a flag. The queue acts on it the next time it reaches the request.
        /// </summary>
        private bool _cancellationRequested;

        internal RestRequest RestRequest { get; set; }

        /// <summary>
        /// These properties read the linked request and throw if RestRequest has not been set.
        /// </summary>
        public object Result { get { return RestRequest.Result; } }

        public bool IsSuccessful { get { return RestRequest.IsSuccessful; } }

        public bool CancellationRequested { get { return _cancellationRequested; } }

        /// <summary>
        /// Logs the request before setting the flag, so the log shows which request was asked to
        /// cancel.
        /// </summary>
        public void CancelRequest()
        {
            new RestRequestLogRecord(RestRequest, "Cancellation requested for request")
                .AppendRequestData()
                .LogInfo();
            _cancellationRequested = true;
        }

        /// <summary>
		/// Callback to invoke when a request response is received with a successful status code.
        /// NOTE: This callback is invoked on the UI thread so any data that is to be updated on the UI must be updated in this callback.
		/// </summary>
        public virtual void OnRequestCompleted() { }

        public virtual void OnRequestCanceled(bool taskWasCanceled = false) { }

        public virtual void OnRequestFailed(IRestRequestError restError, bool retrying = false) { }
    }
}
