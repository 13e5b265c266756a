/*
 * Updates a task by id: adds optional name and email parameters, then reads the updated task from
 * the response.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
    public sealed class UpdateTaskRequest : TaskRequest // PUT /task/:id
    {
        public UpdateTaskRequest(int taskId, RestRequestCallbacks callbacks = null) : base(callbacks)
        {
            RequestData = new SellarioRequestData("/task/" + taskId, "PUT");
        }

        public void AddName(string taskName)
        {
            RequestData.AddRequestParameter("name", taskName);
        }

        public void AddEmail(string email)
        {
            // The email is sent under the parameter name "addresses".
            RequestData.AddRequestParameter("addresses", email);
        }

        internal override object ConvertResults(JObject jObject)
        {
            // A response without a "task" object passes null to the SellarioTaskExtendedData
            // constructor.
            return new SellarioTaskExtendedData(jObject["task"] as JObject);
        }
    }
}
