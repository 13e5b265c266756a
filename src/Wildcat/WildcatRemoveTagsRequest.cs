/*
 * Removes the given tags from one file by sending them as a JSON array in a PUT to
 * api/items/{fileId}/tags. Adding tags uses a POST with the same path and body, so only the HTTP
 * method tells the two apart.
 */
using System.Collections.Generic;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatRemoveTagsRequest : RestRequest
    {
        private const string _basePath = "api/items";

        private readonly string _fileId;
        /// <summary>
        /// The caller's list is kept by reference, so changes made to it before the body is created
        /// appear in the request.
        /// </summary>
        private readonly List<string> _tags;

        public WildcatRemoveTagsRequest(string fileId, List<string> tags, RestRequestCallbacks callbacks = null)
            : base(callbacks)
        {
            _fileId = fileId;
            _tags = tags;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Put; }
        }

        internal override string Url
        {
            get { return new UrlQueryBuilder(_basePath).AppendPath(_fileId).AppendPath("tags"); }
        }


        protected override HttpContent CreateContent()
        {
            return HttpContentUtilities.CreateJsonContent(_tags, true);
        }
    }
}
