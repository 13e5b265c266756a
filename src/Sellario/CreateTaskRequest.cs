using System;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for all the information required for an item on a task.
	/// </summary>
	public abstract class TaskRequest : SellarioRequest<JObject>
	{
		/// <summary>
		/// RequestData is set by each derived constructor; the Add methods below need it to be set
		/// first.
		/// </summary>
		protected TaskRequest(RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
		}
		/// <summary>
		/// Set the project for this task using the project's id.
		/// </summary>
		/// <param name="projectId">The project's id.</param>
		public void AddProjectId(int? projectId)
		{
			// A null id is still stored, so the key is sent with a JSON null value.
			RequestData.AddRequestParameter("project_id", projectId);
		}

		/// <summary>
		/// Set the onwer for this task using the owner's id.
		/// </summary>
		/// <param name="ownerId">The id of the owner.</param>
		public void AddOwnerId(int? ownerId)
		{
			// A null owner id is sent as JSON null, not left out.
			RequestData.AddRequestParameter("owner_id", ownerId);
		}

		/// <summary>
		/// The progress of the task, should be between 0 and 100.
		/// </summary>
		/// <param name="progress">The progress.</param>
		public void AddProgress(int? progress)
		{
			// No range check is made here; a value outside 0 to 100 is passed through as given.
			RequestData.AddRequestParameter("progress", progress);
		}

		/// <summary>
		/// The start date of this task.
		/// </summary>
		/// <param name="date">The start date.</param>
		public void AddStartDate(DateTime? date)
		{
			// A null date is sent as an empty string.
			RequestData.AddDateTimeParameter("start_date", date);
		}

		/// <summary>
		/// The target date of this task.
		/// </summary>
		/// <param name="date">The target date.</param>
		public void AddTargetDate(DateTime? date)
		{
			RequestData.AddDateTimeParameter("target_date", date);
		}

		/// <summary>
		/// The estimated time this task.
		/// </summary>
		/// <param name="hours">The estimated work time.</param>
		public void AddTimeEstimate(int? hours)
		{
			// The value is stored under "time_estimate", the same key the task reply is read from.
			RequestData.AddRequestParameter("time_estimate", hours);
		}

		/// <summary>
		/// The actual time used for this task.
		/// </summary>
		/// <param name="hours">The actual work time</param>
		public void AddTimeActual(int? hours)
		{
			RequestData.AddRequestParameter("time_actual", hours);
		}
	}
	
	/// <summary>
	/// Wrapper for a request to create a new task.
	/// </summary>
	public sealed class CreateTaskRequest : TaskRequest
	{
		/// <summary>
		/// Create a new request.
		/// </summary>
		/// <param name="taskName">The name of the task.</param>
		/// <param name="callbacks">Callbacks for handling success and error requests, may be null.</param>
		public CreateTaskRequest(string taskName, RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
			// The task name is required by this constructor and always sent.
			RequestData = new SellarioRequestData("/task", "POST");
			RequestData.AddRequestParameter("name", taskName);
		}


		/// <summary>
		/// The email address of the user who should be the owner of the task.
		/// Use instead of ownerId parameters if the user is not part of the project yet.
		/// If an email isn't associated with an actual user, an invitation for the task is sent to the user via email.
		/// </summary>
		/// <param name="email">The email of the wanted task owner.</param>
		public void AddEmail(string email)
		{
			// The email is sent under "owner_email_address" and can be used together with an owner
			// id.
			RequestData.AddRequestParameter("owner_email_address", email);
		}

		/// <summary>
		/// Creation returns the full task, so the extended data is parsed, and that requires
		/// "creator", "updated_at" and "comments" in the reply.
		/// </summary>
		internal override object ConvertResults(JObject jObject)
		{
			var taskData = jObject["task"] as JObject;
			return new SellarioTaskExtendedData(taskData);
		}

	}
}
