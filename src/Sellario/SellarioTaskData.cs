using System;
using System.Globalization;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for the "basic" information of a Sellario task
	/// - All relevant information but person who created the task, the date it was updated on and the comments.
	/// </summary>
	public class SellarioTaskData
	{
		internal SellarioTaskData(JObject jObject)
		{
			// The "id" and "created_at" casts throw if the field is missing or null.
			Id = (int)jObject["id"];
			Name = (string)jObject["name"];
			Path = (string)jObject["path"];
			// An unknown or missing state string maps to TaskState.Undefined rather than failing.
			State = ((string)jObject["state"]).TaskStateFromString();
			CreatedAt = (DateTime)jObject["created_at"];
			TargetDate = ParseDate(jObject["target_date"]);
			StartDate = ParseDate(jObject["start_date"]);
			// The "as JValue" keeps a non-value token from reaching the cast, so only a plain
			// value or JSON null is read.
			TimeEstimate = (int?)(jObject["time_estimate"] as JValue);
			TimeActual = (int?)(jObject["time_actual"] as JValue);
			// A missing progress is read as 0, so Progress is never null.
			Progress = (int?)jObject["progress"] ?? 0;

			int? ownerId = null;
			var owner = jObject["owner"] as JObject;
			if (owner != null)
			{
				ownerId = (int?) owner["id"];
				// A non-positive owner id is treated as no owner, so Owner stays null.
				if(ownerId.HasValue && ownerId <= 0)
				{
					ownerId = null;
				}
				
			}
			
			if (ownerId.HasValue)
			{
				Owner = new SellarioUserData(owner);
			}

			var project = jObject["project"] as JObject;
			// The project object is passed on even when it is missing.
			Project = new SellarioProjectData(project);
		}

		/// <summary>
		/// The Id of the task.
		/// </summary>
		public int Id { get; private set; }
		/// <summary>
		/// The name of the task.
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// The path to the task.
		/// </summary>
		public string Path { get; private set; }
		/// <summary>
		/// The state of the task.
		/// </summary>
		public TaskState State { get; private set; }
		/// <summary>
		/// The creation date of the task.
		/// </summary>
		public DateTime CreatedAt { get; private set; }
		/// <summary>
		/// The start date of the task, may not be assigned.
		/// </summary>
		public DateTime? StartDate { get; private set; }
		/// <summary>
		/// The target date of the task, may not be assigned.
		/// </summary>
		public DateTime? TargetDate { get; private set; }
		/// <summary>
		/// The time estimation of the task, may not be assigned.
		/// </summary>
		public int? TimeEstimate { get; private set; }
		/// <summary>
		/// The actual time needed of the task may not be assigned.
		/// </summary>
		public int? TimeActual { get; private set; }
		/// <summary>
		/// The progress of the task.
		/// </summary>
		public int Progress { get; private set; }
		/// <summary>
		/// The responsible person for the task, may not be assigned.
		/// </summary>
		public SellarioUserData Owner { get; private set; }
		/// <summary>
		/// The project for this task.
		/// </summary>
		public SellarioProjectData Project { get; private set; }

		/// <summary>
		/// Reply dates use "yyyy/MM/dd" with invariant culture, unlike the "MM/dd/yyyy" used for
		/// request parameters; for example "2014/03/07" becomes 7 March 2014.
		/// </summary>
		private static DateTime? ParseDate(JToken jToken)
		{
			string dateString = (string) jToken;
			// A null or empty value means no date is set and returns null; any other string that
			// does not match the format throws.
			if (!string.IsNullOrEmpty(dateString))
			{
				return DateTime.ParseExact(dateString, "yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo);
			}

			return null;
		}
	}
}
