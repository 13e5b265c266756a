/*
 * Builds a request that adds followers to a task, by id and by email address, and turns the
 * "followers" array of the reply into a list of SellarioUserData.
 */
namespace Elnerex.Wildcat.RestClient.Sellario
{
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;
    using IO.Log;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public sealed class AddTaskFollowerRequest : SellarioRequest<JObject>
    {
        public AddTaskFollowerRequest(int taskId, List<int> followersIds, List<string> emailAddresses, RestRequestCallbacks callbacks = null) : 
            base(callbacks)
        {
            // For example, taskId 7 gives the path "/task/7/follower".
            RequestData = new SellarioRequestData("/task/" + taskId + "/follower", "POST");

            if (followersIds != null && followersIds.Count > 0)
            {
                // Ids are sent as a JSON array; for example, [3, 5] becomes "[3,5]". A null or
                // empty list omits the parameter.
                RequestData.AddRequestParameter("follower_id", JsonConvert.SerializeObject(followersIds));
            }
            // A null list is treated as empty, and an empty join omits the parameter; two entries
            // are sent as "first,second".
            string followerList = string.Join(",", emailAddresses ?? new List<string>());
            if (!string.IsNullOrEmpty(followerList))
            {
                RequestData.AddRequestParameter("addresses", followerList);
            }
        }

        internal override object ConvertResults(JObject jObject)
        {
            // Gives null when "followers" is missing or is not an array.
            var users = jObject["followers"] as JArray;

            return users.JObjectsToList(t => new SellarioUserData(t));
        }
    }
}
