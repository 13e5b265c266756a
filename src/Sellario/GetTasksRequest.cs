using System;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for a request to get task information.
	/// </summary>
	// ReSharper disable once InconsistentNaming
	public sealed class GetTasksRequest : TaskRequest
	{
		/// <summary>
		/// Create a new request.
		/// </summary>
		/// <param name="callbacks">Callbacks for handling success and error requests, may be null.</param>
		public GetTasksRequest(RestRequestCallbacks callbacks = null) : base(callbacks)
		{
			// Each filter method writes a named parameter; calling the same one twice keeps only
			// the last value.
			RequestData = new SellarioRequestData("/tasks", "GET");
		}

		/// <summary>
		/// Only retrieve tasks with the given name.
		/// </summary>
		/// <param name="taskName">The task name.</param>
		public void AddName(string taskName)
		{
			RequestData.AddRequestParameter("name", taskName);
		}

		/// <summary>
		/// Only retrieve tasks with the given state.
		/// </summary>
		/// <param name="state">The wanted state.</param>
		public void AddState(TaskState state)
		{
			// AddState and AddStates share the "state" key, so whichever is called last wins.
			RequestData.AddRequestParameter("state", state.TaskStateToString());
		}

		/// <summary>
		/// Only retrieve tasks with the given states. Example: AddStates(TaskState.Active, TaskState.Snoozing);
		/// </summary>
		/// <param name="states">The wanted states.</param>
		public void AddStates(params TaskState[] states)
		{
			// States are joined with commas; for example, Active and Snoozing give
			// "active,snoozing". An empty array sends an empty string.
			RequestData.AddRequestParameter("state", string.Join(",", states.Select(state => state.TaskStateToString()) ));
		}


		/// <summary>
		/// Only retrieve tasks with target dates later than the given date.
		/// </summary>
		/// <param name="date">The target time of the tasks will be after this date.</param>
		public void AddMinimumTargetDate(DateTime date)
		{
			// Dates go through the "MM/dd/yyyy" request format.
			RequestData.AddDateTimeParameter("target_date_after", date);
		}

		/// <summary>
		/// Only retrieve tasks with target dates ealier than the given date.
		/// </summary>
		/// <param name="date">The target time of the tasks will be before this date.</param>
		public void AddMaximumTargetDate(DateTime date)
		{
			RequestData.AddDateTimeParameter("target_date_before", date);
		}


		/// <summary>
		/// Only retrieve tasks where the systemgenerated progress (Not user-generated) is greater than the given value.
		/// </summary>
		/// <param name="progress">The minimum progress.</param>
		public void AddMinimumProgress(int progress)
		{
			// Progress filters are sent as given, with no range check.
			RequestData.AddRequestParameter("progress_greater", progress);
		}
		
		/// <summary>
		/// Only retrieve tasks where the systemgenerated progress (Not user-generated) is different from the given value.
		/// </summary>
		/// <param name="progress">The progress to exclude.</param>
		public void AddProgresNot(int progress)
		{
			RequestData.AddRequestParameter("progress_not", progress);
		}


		/// <summary>
		/// Only retrieve tasks where the systemgenerated progress (Not user-generated) is less than the given value.
		/// </summary>
		/// <param name="progress">The maximum progress.</param>
		public void AddMaximumProgress(int progress)
		{
			RequestData.AddRequestParameter("progress_less", progress);
		}

		/// <summary>
		/// Limit the number of retrieved tasks.
		/// </summary>
		/// <param name="limit">The maximum number of tasks to fetch.</param>
		public void AddTaskLimit(int limit)
		{
			// The value is sent as given, with no range check.
			RequestData.AddRequestParameter("limit", limit);
		}

		/// <summary>
		/// Only retrieve tasks with start dates before the given date.
		/// </summary>
		/// <param name="date">The start time of the tasks will be before this date.</param>
		public void AddStartBeforeDate(DateTime date)
		{
			RequestData.AddDateTimeParameter("start_before", date);
		}

		/// <summary>
		/// Only retrieve tasks with start dates after the given date.
		/// </summary>
		/// <param name="date">The start time of the tasks will be after this date.</param>
		public void AddStartAfterDate(DateTime date)
		{
			RequestData.AddDateTimeParameter("start_after", date);
		}

		/// <summary>
		/// Only retrieve tasks with the given start dates.
		/// </summary>
		/// <param name="date">The start time of the tasks will be this date.</param>
		public void AddStartOnDate(DateTime date)
		{
			RequestData.AddDateTimeParameter("start_on", date);
		}

		/// <summary>
		/// A task list reply holds only basic task data, not the extended fields.
		/// </summary>
		internal override object ConvertResults(JObject jObject)
		{
			var tasks = jObject["tasks"] as JArray;
			// If "tasks" is missing, the array is null when the list is built.
			return tasks.JObjectsToList(t => new SellarioTaskData(t));
		}
	}
}
