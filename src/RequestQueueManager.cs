/*
 * Keeps one client's requests in two queues, pending and sent, and moves them from pending to sent
 * when the shared sender asks for a batch. A request joins the sent queue before its send delegate
 * runs. It leaves that queue only through RemoveRequest or a send that throws. Pending entries are
 * removed after the loop, because a KeyedCollection cannot change while it is being enumerated.
 * Suspension, throttling and the client's readiness check decide which requests stay pending for a
 * later batch.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elnerex.Wildcat.RestClient
{
    public class RequestQueueManager
    {
        private readonly RequestQueue _pendingRequests = new RequestQueue();
        private readonly RequestQueue _sentRequests = new RequestQueue();
        private readonly Func<RestRequest, bool> _CanSendRequestNowDelegate;
        private readonly Func<RestRequest, Task<object>> _SendRequestDelegate;
        private bool _suspendAllRequests;

        internal RequestQueueManager(Func<RestRequest, bool> CanSendRequestNowDelegate,
            Func<RestRequest, Task<object>> SendRequestDelegate)
        {
            _CanSendRequestNowDelegate = CanSendRequestNowDelegate;
            _SendRequestDelegate = SendRequestDelegate;
        }

        public int PendingRequestCount
        {
            get { return _pendingRequests.Count; }
        }

        public int SentRequestCount
        {
            get { return _sentRequests.Count; }
        }

        public int ThrottlingDelay { get; set; }
        public DateTime? LastThrottledRequestSent { get; set; }

        public void ClearQueues()
        {
            _sentRequests.Clear();
            _pendingRequests.Clear();
        }

        /// <summary>
        /// A request that is already in flight or already pending is refused, so each request sits
        /// in at most one queue.
        /// </summary>
        public bool QueueRequest(RestRequest request)
        {
            if(_sentRequests.Contains(request))
            {
                return false;
            }
            return _pendingRequests.AddItem(request);
        }

        public bool RemoveRequest(RestRequest request)
        {
            // The sent queue is checked first, and the pending queue is searched only when the
            // request was not in flight.
            var removed = _sentRequests.Remove(request);
            if(!removed)
            {
                removed = _pendingRequests.Remove(request);
            }
            return removed;
        }

        internal void SuspendSendingRequests()
        {
            _suspendAllRequests = true;
        }

        internal void ResumeSendingRequests()
        {
            _suspendAllRequests = false;
        }

        internal int SendNextBatch(int batchSize)
        {
            // While suspended, nothing is sent and both queues stay as they are.
            if(_suspendAllRequests)
            {
                return 0;
            }
            var requestsSent = 0;
            var requestsToBeRemoved = new List<RestRequest>();
            RestRequest requestBeingSent = null;
            try
            {
                foreach (var restRequest in _pendingRequests)
                {
                    // A batch size of zero or less therefore sends nothing, even when requests are
                    // pending.
                    if (requestsSent >= batchSize)
                    {
                        break;
                    }

                    var callbacks = restRequest.Callbacks;
                    // Cancelled requests are dropped from the pending queue and do not count
                    // toward the batch.
                    if (callbacks.CancellationRequested)
                    {
                        restRequest.CancelRequest();
                        requestsToBeRemoved.Add(restRequest);
                        continue;
                    }
                    if (restRequest.ThrottleRequest)
                    {
                        if (LastThrottledRequestSent != null)
                        {
                            var elapsed = DateTime.Now.Subtract((DateTime)LastThrottledRequestSent).TotalMilliseconds;
                            // ThrottlingDelay is in milliseconds. With a delay of 500 and the last
                            // throttled send 200 ms ago, this request stays pending and the loop
                            // moves on. Before any throttled send, LastThrottledRequestSent is
                            // null and there is no wait.
                            if (elapsed < ThrottlingDelay)
                            {
                                //Interval has not passed yet
                                continue;
                            }
                        }
                    }
                    if (_CanSendRequestNowDelegate(restRequest))
                    {
                        _sentRequests.AddItem(restRequest);
                        requestBeingSent = restRequest;
                        // The returned task is not awaited here, so its completion must be handled
                        // by the delegate's own continuation.
                        _SendRequestDelegate(restRequest);
                        requestBeingSent = null;
                        requestsToBeRemoved.Add(restRequest);
                        requestsSent++;
                    }
                }
            }
            catch (Exception exception)
            {
                // A send that threw has no completion to end it, so it leaves both queues and
                // fails here.
                if (requestBeingSent != null)
                {
                    _sentRequests.Remove(requestBeingSent);
                    requestsToBeRemoved.Add(requestBeingSent);
                    requestBeingSent.Callbacks.OnRequestFailed(new RestRequestError(exception));
                }
            }
            // Runs even after an exception, so requests handled before the failure still leave the
            // pending queue. An exception thrown outside a send leaves requestBeingSent null and
            // is dropped without a callback.
            foreach(var request in requestsToBeRemoved)
            {
                //Remove sent request from pendingRequests collection
                _pendingRequests.Remove(request);
            }
            return requestsSent;
        }
    }
}
