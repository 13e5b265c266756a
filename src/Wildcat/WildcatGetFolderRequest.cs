/*
 * Fetches one folder with a GET on api/items followed by its id and parses the reply into a
 * WildcatFolder, whose file and subfolder counts come from the server.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatGetFolderRequest : RestRequest<JObject>
    {
        private const string _basePath = "api/items";

        private readonly string _folderId;
        private readonly bool _countDeletedItems;
        
        public WildcatGetFolderRequest(string folderId, bool countDeletedItems, RestRequestCallbacks callbacks = null) 
            : base(callbacks)
        {
            _folderId = folderId;
            _countDeletedItems = countDeletedItems;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Get; }
        }

        internal override string Url
        {
            get
            {
                var url = new UrlQueryBuilder(_basePath).AppendPath(_folderId);

                // The showDeleted query item is added only when countDeletedItems is true. When it
                // is false, no query item is sent at all, rather than showDeleted=false.
                if (_countDeletedItems)
                {
                    url.AppendQueryItem("showDeleted", "true");
                }
                return url.Url;
            }
        }

        internal override object ConvertResults(JObject jObject)
        {
            return new WildcatFolder(jObject);
        }
    }
}
