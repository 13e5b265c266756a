using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for a request to get information about a specific task.
	/// </summary>
	public sealed class GetTaskRequest : TaskRequest
	{
		/// <summary>
		/// Create a new request.
		/// </summary>
		/// <param name="taskId">The Id of the task.</param>
		/// <param name="callbacks">Callbacks for handling success and error requests, may be null.</param>
		public GetTaskRequest(int taskId, RestRequestCallbacks callbacks = null) : base(callbacks)
		{
			// The id goes directly into the path; the Add methods inherited from TaskRequest can
			// still add body parameters.
			RequestData = new SellarioRequestData("/task/" + taskId, "GET");
		}

		/// <summary>
		/// A single task reply is parsed with the extended data, which includes creator and
		/// comments.
		/// </summary>
		internal override object ConvertResults(JObject jObject)
		{
			var taskData = jObject["task"] as JObject;
			return new SellarioTaskExtendedData(taskData);
		}

	}
}
