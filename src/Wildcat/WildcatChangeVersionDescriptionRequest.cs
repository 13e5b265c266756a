/*
 * Builds a PUT to api/items/version that changes the description of one file version. The file id,
 * version id and description travel in the JSON body rather than the URL, and the reply is parsed
 * into a WildcatFileVersion.
 */
using System;
using System.Dynamic;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatChangeVersionDescriptionRequest : RestRequest<JObject>
    {
        private const string _basePath = "api/items/version";

        private readonly string _fileId;
        private readonly string _versionId;
        private readonly string _description;

        public WildcatChangeVersionDescriptionRequest(string fileId, string versionId, string description,
            RestRequestCallbacks callbacks = null) : base(callbacks)
        {
            _fileId = fileId;
            _versionId = versionId;
            // Backslashes are doubled before quotes are escaped; in the other order, the backslash
            // added before each quote would be doubled too. Example: a"b\c becomes a\"b\\c. A null
            // description throws here.
            _description = description.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Put; }
        }

        internal override string Url
        {
            get { return _basePath; }
        }

        protected override HttpContent CreateContent()
        {
            return
                HttpContentUtilities.CreateJsonContent(new {fileId = _fileId, versionId = _versionId, description = _description}, false);
        }

        internal override object ConvertResults(JObject jObject)
        {
            return new WildcatFileVersion(jObject);
        }
    }

}
