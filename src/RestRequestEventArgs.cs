/*
 * Event data carrying one RestRequest; the implicit conversion lets a request be passed wherever
 * these arguments are expected.
 */
using System;

namespace Elnerex.Wildcat.RestClient
{
    public class RestRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Settable only through the conversion, so each instance wraps the request it was made
        /// from.
        /// </summary>
        public RestRequest Request { get; private set; }

        public static implicit operator RestRequestEventArgs(RestRequest request)
        {
            return new RestRequestEventArgs() {Request = request};
        }
    }
}
