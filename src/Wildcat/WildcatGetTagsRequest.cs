/*
 * Reads the tags of one file with a GET on api/items/{fileId}/tags, and the result is a list of
 * strings rather than record objects. The set, remove and remove-all tag requests use the same
 * path and differ only in HTTP method and body: POST, PUT and DELETE.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatGetTagsRequest : RestRequest<JArray>
    {
        private const string _basePath = "api/items";

        private readonly string _fileId;
        
        public WildcatGetTagsRequest(string fileId, RestRequestCallbacks callbacks = null) 
            : base(callbacks)
        {
            _fileId = fileId;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Get; }
        }

        internal override string Url
        {
            get { return new UrlQueryBuilder(_basePath).AppendPath(_fileId).AppendPath("tags"); }
        }

        internal override object ConvertResults(JArray jArray)
        {
            // The array holds plain tag values, each read as a string.
            return jArray.JTokensToList<string>();
        }
    }
}
