/*
 * A WebRequestHandler whose send passes straight to the base; RestClient sets its read/write
 * timeout and client certificates.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Elnerex.Wildcat.RestClient
{
    class RestRequestHandler : WebRequestHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return base.SendAsync(request, cancellationToken);
        }
    }
}
