/*
 * Fetches a single version of a file with a GET and parses the returned JSON object into a
 * WildcatFileVersion.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatGetFileVersionRequest : RestRequest<JObject>
    {
        private const string _basePath = "api/items";
        private readonly string _fileId;
        private readonly string _versionId;

        public WildcatGetFileVersionRequest(string fileId, string versionId, RestRequestCallbacks callbacks = null) :
            base(callbacks)
        {
            _fileId = fileId;
            _versionId = versionId;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Get; }
        }

        internal override string Url
        {
            // The other version requests start at api/items/version, but this path appends the
            // file id, the literal version and then the version id after api/items.
            get { return new UrlQueryBuilder(_basePath).AppendPath(_fileId, "version", _versionId).Url; }
        }

        internal override object ConvertResults(JObject jObject)
        {
            return new WildcatFileVersion(jObject);
        }
    }

}
