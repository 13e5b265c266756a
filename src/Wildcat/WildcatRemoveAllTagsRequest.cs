/*
 * Removes every tag from one file with a DELETE on api/items/{fileId}/tags. No body is sent,
 * whereas WildcatRemoveTagsRequest sends a PUT with the list of tags to drop.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Framework;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatRemoveAllTagsRequest : RestRequest
    {
        private const string _basePath = "api/items";

        private readonly string _fileId;

        public WildcatRemoveAllTagsRequest(string fileId, RestRequestCallbacks callbacks = null) 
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
            get { return new UrlQueryBuilder(_basePath).AppendPath(_fileId).AppendPath("tags"); }
        }
    }
}
