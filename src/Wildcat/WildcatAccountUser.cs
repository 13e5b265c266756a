/*
 * Builds an account-scoped user from a server JSON object. The WildcatUser base constructor reads
 * the shared identity fields first, then this type reads four account-level strings; a key missing
 * from the object leaves its property null.
 */
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public class WildcatAccountUser : WildcatUser
    {
        internal WildcatAccountUser(JObject jObject)
            : base(jObject)
        {
            InvitationStatus = (string)jObject["invitationStatus"];
            AccountRole = (string)jObject["accountRole"];
            AccountUserStatus = (string)jObject["accountUserStatus"];
            UserType = (string)jObject["userType"];
        }

        public string InvitationStatus { get; private set; }

        public string AccountRole { get; private set; }

        public string AccountUserStatus { get; private set; }

        public string UserType { get; private set; }
    }
}
