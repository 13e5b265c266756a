using Newtonsoft.Json.Linq;
using System;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for comments on Sellario tasks.
	/// </summary>
	public class SellarioTaskCommentData
	{
		/// <summary>
		/// Both fields are required; a missing or null "created_at" makes the DateTime cast throw.
		/// </summary>
		internal SellarioTaskCommentData(JObject jObject)
		{
			Text = (string)jObject["text"];
			CreatedAt = (DateTime)jObject["created_at"];
		}

		/// <summary>
		/// The comment text.
		/// </summary>
		public string Text { get; private set; }

		/// <summary>
		/// The date the comment was posted on.
		/// </summary>
		public DateTime CreatedAt { get; private set; }
	}
}
