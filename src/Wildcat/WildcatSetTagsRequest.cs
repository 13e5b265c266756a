/*
 * Adds tags to one file by POSTing them as a JSON array to api/items/{fileId}/tags.
 * WildcatRemoveTagsRequest sends the same body with a PUT, and this request defines no result
 * conversion.
 */
using System.Collections.Generic;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatSetTagsRequest : RestRequest
    {
        private const string _basePath = "api/items";

        private readonly string _fileId;
        /// <summary>
        /// Kept by reference, so changes to the caller's list made before the body is created are
        /// included.
        /// </summary>
        private readonly List<string> _tags;

        public WildcatSetTagsRequest(string fileId, List<string> tags, RestRequestCallbacks callbacks = null) 
            : base(callbacks)
        {
            _fileId = fileId;
            _tags = tags;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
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
