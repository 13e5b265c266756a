/*
 * Promotes an earlier version of a file with a PUT on
 * api/items/version/promote/{fileId}/{versionId}. The JSON body carries the checkout token,
 * whether a new version is created on revert, and an optional comment, and the reply is parsed
 * into a WildcatFile rather than a file version.
 */
using System.Dynamic;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatPromoteFileVersionRequest : RestRequest<JObject>
    {
        private const string _basePath = "api/items/version";

        private readonly string _fileId;
        private readonly string _versionId;
        private readonly string _checkouToken;
        private readonly bool _createVersionOnRevert;
        private readonly string _versionComment;


        public WildcatPromoteFileVersionRequest(string fileId, string versionId,
            string checkouToken, bool createVersionOnRevert, string versionComment = null, RestRequestCallbacks callbacks = null) : base(callbacks)
        {
            _fileId = fileId;
            _versionId = versionId;
            _checkouToken = checkouToken;
            _createVersionOnRevert = createVersionOnRevert;
            _versionComment = versionComment;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Put; }
        }

        internal override string Url
        {
            get
            {
                return new Framework.UrlQueryBuilder(_basePath).AppendPath("promote", _fileId, _versionId).Url;
            }
        }

        protected override HttpContent CreateContent()
        {
            // An ExpandoObject lets the versionComment property be left out of the body entirely
            // when no comment is given.
            dynamic json = new ExpandoObject();
            // The flag is sent as the string "true" or "false", not as a JSON boolean.
            json.createVersionOnRevert = _createVersionOnRevert ? "true" : "false";
            json.checkoutToken = _checkouToken;
            if (!string.IsNullOrEmpty(_versionComment))
            {
                json.versionComment = _versionComment;
            }

            // Because json is dynamic, this call is bound at run time.
            return HttpContentUtilities.CreateJsonContent(json);
        }

        internal override object ConvertResults(JObject jObject)
        {
            return new WildcatFile(jObject);
        }
    }
}
