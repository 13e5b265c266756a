using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    /// <summary>
    /// One account of the connect reply, with the signed-in user's role in it.
    /// </summary>
    public class WildcatAccount
    {
        internal WildcatAccount(JObject jObject)
        {
            AccountRefId = (string)jObject["accountRefId"];
            AccountRole = (string)jObject["accountRole"];
        }

        /// <summary>The account's id, as search and the account user list take it.</summary>
        public string AccountRefId { get; private set; }

        public string AccountRole { get; private set; }
    }
}
