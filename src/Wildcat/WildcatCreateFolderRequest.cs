/*
 * Builds the POST that creates a folder under a parent folder. Unlike the JSON requests nearby, it
 * sends a form-url-encoded body to api/items with the parent id, the name and a fixed type, and
 * the reply is parsed into a WildcatFolder.
 */
using System.Collections.Generic;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatCreateFolderRequest : RestRequest<JObject>
    {
        private const string _basePath = "api/items";

        private readonly string _parentFolderId;
        private readonly string _folderName;

        public WildcatCreateFolderRequest(string parentFolderId, string folderName, RestRequestCallbacks callbacks = null)
            :
            base(callbacks)
        {
            _parentFolderId = parentFolderId;
            _folderName = folderName;
        }

        internal override string Url
        {
            get { return _basePath; }
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
        }

        internal override object ConvertResults(JObject jObject)
        {
            return new WildcatFolder(jObject);
        }

        protected override HttpContent CreateContent()
        {
            // The type entry is always folder. FormUrlEncodedContent percent-encodes each value,
            // so the name gets no manual escaping.
            var data = new Dictionary<string, string>
            {
                {"parentId", _parentFolderId},
                {"name", _folderName},
                {"type", "folder"}
            };

            return new FormUrlEncodedContent(data);
        }
    }
}
