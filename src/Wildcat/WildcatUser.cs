/*
 * Holds a user's identity as read from a server JSON object: id, email, display name, and first
 * and last names. The constructor is internal and the setters private, so callers get read-only
 * values, and a missing key leaves its property null.
 */
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public class WildcatUser
    {
        internal WildcatUser(JObject jObject)
        {
            UserRefId = (string)jObject["userRefId"];
            EmailAddress = (string)jObject["emailAddress"];
            DisplayName = (string)jObject["displayName"];
            FirstName = (string)jObject["firstName"];
            LastName = (string)jObject["lastName"];
        }

        public string DisplayName { get; private set; }

        public string EmailAddress { get; private set; }

        public string UserRefId { get; private set; }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }
    }
}
