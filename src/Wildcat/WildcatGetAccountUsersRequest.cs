/*
 * Builds a GET request for the users of an account. The URL starts from the users path and carries
 * the account reference id as a query item, plus the account role when one is given. The JSON
 * array in the reply is turned into a list of WildcatAccountUser objects.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	public sealed class WildcatGetAccountUsersRequest : RestRequest<JArray>
	{
        private const string _basePath = "api/users";
        private readonly string _accountRefId;
        private readonly string _accountRole;
	    
        /// <summary>
        /// The callbacks argument may be omitted, in which case null is passed on to the base
        /// request.
        /// </summary>
        public WildcatGetAccountUsersRequest(string accountRefId, string accountRole, RestRequestCallbacks callbacks=null) : base(callbacks)
        {
            _accountRefId = accountRefId;
            _accountRole = accountRole;

        }
        internal override string Url
        {
            get
            {
                var urlBuilder = new UrlQueryBuilder(_basePath);
                urlBuilder.AppendQueryItem("accountRefId", _accountRefId);
                // A null or empty role is left out of the query, so the server then receives only
                // accountRefId.
                if (!string.IsNullOrEmpty(_accountRole))
                {
                    urlBuilder.AppendQueryItem("accountRole", _accountRole);
                }
                return urlBuilder.Url;
            }
        }

        internal override HttpMethod HttpMethod { get { return HttpMethod.Get; } }

        internal override object ConvertResults(JArray jArray)
        {
            // Each element of the array is mapped by the WildcatAccountUser constructor, one user
            // per element.
            return jArray.JObjectsToList(t => new WildcatAccountUser(t));
        }
	}
}
