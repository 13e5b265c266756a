using System;
using System.Collections.Generic;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for the detailed information of a Sellario task.
	/// </summary>
	public class SellarioTaskExtendedData : SellarioTaskData
	{
		internal SellarioTaskExtendedData(JObject jObject)
			: base(jObject)
		{
			// The creator object is passed on without a null check, unlike the owner in the base
			// class.
			var creator = jObject["creator"] as JObject;
			Creator = new SellarioUserData(creator);
			UpdatedAt = (DateTime)jObject["updated_at"];

			// The comments array is read with "as", so a missing field yields null before the list
			// is built.
			var comments = jObject["comments"] as JArray;
			Comments = comments.JObjectsToList(t => new SellarioTaskCommentData(t));
		}
		/// <summary>
		/// The date this task was updated on.
		/// </summary>
		public DateTime UpdatedAt { get; private set; }
		/// <summary>
		/// A list of all comments for this task.
		/// </summary>
		public List<SellarioTaskCommentData> Comments { get; private set; }
		/// <summary>
		/// The creator of the task.
		/// </summary>
		public SellarioUserData Creator { get; private set; }
	}
}
