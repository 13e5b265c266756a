/*
 * Fetches one file record with a GET on the items path, with the file ID appended, and turns the
 * JSON object the server returns into a WildcatFile.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public class WildcatGetFileRequest : RestRequest<JObject>
    {
        private const string _basePath = "api/items";
        private readonly string _fileId;

        public WildcatGetFileRequest(string fileId, RestRequestCallbacks callbacks = null)
            : base(callbacks)
        {
            _fileId = fileId;
        }
        internal override string Url
        {
            // The ID is added as a path segment, not as a query value.
            get { return new UrlQueryBuilder(_basePath).AppendPath(_fileId); }
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Get; }
        }

        /// <summary>
        /// WildcatFile reads the checkout fields only when checkedOut is true.
        /// </summary>
        internal override object ConvertResults(JObject jObject)
        {
            return new WildcatFile(jObject);
        }
    }
}
