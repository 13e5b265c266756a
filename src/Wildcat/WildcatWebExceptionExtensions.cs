/*
 * Decides whether a failed web request may be sent again. Only a non-null exception whose status
 * is one of seven listed failures qualifies: name resolution, connect, receive, send, keep-alive,
 * protocol error or timeout.
 */
using System.Collections.Generic;
using System.Net;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public static class WildcatWebExceptionExtensions
    {
        private static readonly List<WebExceptionStatus> _webExceptionsToProcess = new List<WebExceptionStatus>()
            {
                WebExceptionStatus.NameResolutionFailure,
                WebExceptionStatus.ConnectFailure,
                WebExceptionStatus.ReceiveFailure, 
                WebExceptionStatus.SendFailure, 
                WebExceptionStatus.KeepAliveFailure,
                WebExceptionStatus.ProtocolError,
                WebExceptionStatus.Timeout
            };

        public static bool AllowResendingRequests(this WebException webException)
        {
            // A null exception gives false rather than throwing, and so does any status missing
            // from the list, such as RequestCanceled.
            return webException != null && _webExceptionsToProcess.Contains(webException.Status);
        }
    }
}
