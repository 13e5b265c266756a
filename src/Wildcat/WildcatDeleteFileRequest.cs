/*
 * Builds a DELETE of one item at api/items followed by its id; it sends no body and defines no
 * result conversion.
 */
using System.Net.Http;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public class WildcatDeleteFileRequest : RestRequest
    {
        private const string _basePath = "api/items";

        private readonly string _fileId;

        public WildcatDeleteFileRequest(string fileId, RestRequestCallbacks callbacks = null)
            : base(callbacks)
        {
            _fileId = fileId;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Delete; }
        }

        internal override string Url
        {
            get { return new Framework.UrlQueryBuilder(_basePath).AppendPath(_fileId); }
        }
    }

}
