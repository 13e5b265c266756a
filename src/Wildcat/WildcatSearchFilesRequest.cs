/*
 * Searches files within an account with a GET on api/items whose query string carries accountRefId
 * and query. Each object of the returned array is mapped to a WildcatFile.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public class WildcatSearchFilesRequest : RestRequest<JArray>
    {
        private const string _basePath = "api/items";

        private readonly string _accountRefId;
        private readonly string _query;

        public WildcatSearchFilesRequest(string accountRefId, string query, RestRequestCallbacks callbacks = null)
            : base(callbacks)
        {
            _accountRefId = accountRefId;
            _query = query;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Get; }
        }

        internal override string Url
        {
            get
            {
                // No path segment follows api/items. Example: accountRefId a1 and query report
                // give api/items with accountRefId=a1 and query=report in the query string.
                var url = new UrlQueryBuilder(_basePath);
                url.AppendQueryItem("accountRefId", _accountRefId, false);
                url.AppendQueryItem("query", _query, false);
                return url.Url;
            }
        }

        internal override object ConvertResults(JArray jArray)
        {
            return jArray.JObjectsToList(t => new WildcatFile(t));
        }
    }

}
