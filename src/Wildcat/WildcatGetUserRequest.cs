/*
 * Fetches one user with a GET on api/users followed by the user id. The reply is parsed into a
 * plain WildcatUser, so only the five identity fields are read; the account-level fields that
 * WildcatAccountUser adds are not read here.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{


    public sealed class WildcatGetUserRequest : RestRequest<JObject>
    {
        private const string _basePath = "api/users";

        private readonly string _userId;
        
        public WildcatGetUserRequest(string userId, RestRequestCallbacks callbacks = null) 
            : base(callbacks)
        {
            _userId = userId;
        }

        internal override string Url
        {
            get { return new UrlQueryBuilder(_basePath).AppendPath(_userId).Url; }
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Get; }
        }

        internal override object ConvertResults(JObject jObject)
        {
            return new WildcatUser(jObject);
        }
    }
}
