using System.Web;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for a request to comment on a given task.
	/// </summary>
	public sealed class CreateTaskCommentRequest : SellarioRequest<JObject>
	{
		/// <summary>
		/// Create a new request.
		/// </summary>
		/// <param name="taskId">The id of the task to comment on.</param>
		/// <param name="comment">The comment.</param>
		/// <param name="callbacks">Callbacks for handling success and error requests, may be null.</param>
		public CreateTaskCommentRequest(int taskId, string comment, RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
			// The task id is part of the path; for example, id 42 gives "/task/42/comment".
			RequestData = new SellarioRequestData("/task/" + taskId + "/comment", "POST");
			// The comment text is URL-encoded before it goes into the JSON body.
			RequestData.AddRequestParameter("text", HttpUtility.UrlEncode(comment));
		}
		/// <summary>
		/// The created comment is read from the "comment" field of the reply.
		/// </summary>
		internal override object ConvertResults(JObject jObject)
		{
			var comment = jObject["comment"] as JObject;
			return new SellarioTaskCommentData(comment);
		}
	}
}
