/*
 * Builds a DELETE for one file version at api/items/version followed by the version id. Only the
 * version id goes into the URL, and no body is sent.
 */
using System.Net.Http;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatDeleteFileVersionRequest : RestRequest
    {
        private const string _basePath = "api/items/version";

        private readonly string _versionId;

        public WildcatDeleteFileVersionRequest(string versionId, RestRequestCallbacks callbacks = null)
            : base(callbacks)
        {
            _versionId = versionId;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Delete; }
        }

        internal override string Url
        {
            get { return new Framework.UrlQueryBuilder(_basePath).AppendPath(_versionId).Url; }
        }
    }
}
