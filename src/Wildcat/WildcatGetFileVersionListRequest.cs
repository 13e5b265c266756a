/*
 * Fetches the version list of one file with a GET on api/items/version followed by the file id.
 * The reply is a JSON array, and ConvertResults maps each object in it to a WildcatFileVersion,
 * returning the list as the result.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{

    public sealed class WildcatGetFileVersionListRequest : RestRequest<JArray>
    {
        private const string _basePath = "api/items/version";
        private readonly string _fileId;

        public WildcatGetFileVersionListRequest(string fileId, RestRequestCallbacks callbacks = null)
            : base(callbacks)
        {
            _fileId = fileId;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Get; }
        }

        internal override object ConvertResults(JArray jArray)
        {
            return jArray.JObjectsToList(t => new WildcatFileVersion(t));
        }

        internal override string Url
        {
            get { return new UrlQueryBuilder(_basePath).AppendPath(_fileId).Url; }
        }
    }

}
