/*
 * A process-wide singleton. On each tick of a Windows Forms timer, it asks every registered queue
 * manager to send requests until the number in flight across all of them reaches the batch size.
 * Managers are asked in registration order, so earlier ones fill the free slots first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Elnerex.Wildcat.RestClient
{
    class RequestSender
    {
        private const int _defaultBatchSize = 10;
        private const int _defaultTimerInterval = 100;
        private int _batchSize = _defaultBatchSize;
        private readonly Timer _timer = new Timer();
        private readonly List<RequestQueueManager> _queueManagers = new List<RequestQueueManager>();
        /// <summary>
        /// Created on first use of the class, so the timer belongs to that thread and its ticks
        /// arrive through that thread's message loop.
        /// </summary>
        private static readonly RequestSender _requestSender = new RequestSender();

        private RequestSender()
        {
            _timer.Interval = _defaultTimerInterval;
            _timer.Tick += OnTimer;
            _timer.Start();
        }

        public static RequestSender GetRequestSender()
        {
            return _requestSender;
        }

        public void RegisterQueueManager(RequestQueueManager queueManager)
        {
            _queueManagers.Add(queueManager);
        }

        public void ConfigureRestQueue(int batchSize, int interval)
        {
            // The batch size can only grow, so a value below the current one is ignored; the
            // interval is ignored unless it is positive.
            if(batchSize > _batchSize)
            {
                _batchSize = batchSize;
            }
            if(interval > 0)
            {
                _timer.Interval = interval;
            }
        }

        private bool SendNextBatch()
        {
            var sentRequestsCount = _queueManagers.Sum(manager => manager.SentRequestCount);
            // Free slots are the batch size minus the requests still in flight. With a batch size
            // of 10 and 7 in flight, 3 may be sent; if the first manager sends 2, the next is
            // offered 1.
            var requestsToSend = _batchSize - sentRequestsCount;

            if (requestsToSend > 0)
            {
                var requestsSent = 0;
                foreach (var queueManager in _queueManagers)
                {
                    requestsSent += queueManager.SendNextBatch(requestsToSend - requestsSent);
                    if (requestsSent >= requestsToSend)
                    {
                        break; //No need to check others if requests to send collection was filled.
                    }
                }
            }

            return true;
        }

        private void OnTimer(object sender, EventArgs e)
        {
            SendNextBatch();
        }
    }
}
