/*
 * Converts TaskState values to the lowercase strings used in requests and back again, sharing one
 * set of constants so both directions use the same spellings. GetTasksRequest uses the forward
 * mapping to build its state filters, and SellarioTaskData uses the reverse mapping to read a
 * task's "state" field.
 */
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	internal static class TaskStateExtensions
	{
		private const string _proposed = "proposed";
		private const string _active = "active";
		private const string _snoozing = "snoozing";
		private const string _finished = "finished";
		private const string _closed = "closed";
		private const string _archived = "archived";
		private const string _deleted = "deleted";
		private const string _future = "future";

		/// <summary>
		/// Any state not listed below, such as Undefined, falls through to null, so AddState would
		/// then store null as the "state" parameter.
		/// </summary>
		public static string TaskStateToString(this TaskState state)
		{
			switch (state)
			{
				case TaskState.Proposed:
					return _proposed;
				case TaskState.Active:
					return _active;
				case TaskState.Snoozing:
					return _snoozing;
				case TaskState.Finished:
					return _finished;
				case TaskState.Closed:
					return _closed;
				case TaskState.Archived:
					return _archived;
				case TaskState.Deleted:
					return _deleted;
				case TaskState.Future:
					return _future;
			}
			return null;
		}

		public static TaskState TaskStateFromString(this string stateString)
		{
			switch (stateString)
			{
				case _proposed:
					return TaskState.Proposed;
				case _active:
					return TaskState.Active;
				case _snoozing:
					return TaskState.Snoozing;
				case _finished:
					return TaskState.Finished;
				case _closed:
					return TaskState.Closed;
				case _archived:
					return TaskState.Archived;
				case _deleted:
					return TaskState.Deleted;
				case _future:
					return TaskState.Future;
				// The match is exact and case-sensitive, so "Active", an unknown word or a null
				// string all give Undefined instead of throwing.
				default:
					return TaskState.Undefined;
			}
		}
	}
}
