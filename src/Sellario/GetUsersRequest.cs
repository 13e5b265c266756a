using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for a request to get information about all users in a workspace or company.
	/// </summary>
	public sealed class GetUsersRequest : SellarioRequest<JObject>
	{
		/// <summary>
		/// Create a new request.
		/// </summary>
		/// <param name="callbacks">Callbacks for handling success and error requests, may be null.</param>
		public GetUsersRequest(RestRequestCallbacks callbacks = null) : base(callbacks)
		{
			// Users are read from a JSON object under "users", not from an array.
			RequestData = new SellarioRequestData("/users", "GET");
		}
		
		/// <summary>
		/// Limit the number of returned results.
		/// </summary>
		/// <param name="limit">The maximum number of results.</param>
		public void AddLimit(int limit)
		{
			// Limit and offset together give paging; for example, limit 20 with offset 40 asks for
			// the third page.
			RequestData.AddRequestParameter("limit", limit);
		}

		/// <summary>
		/// Return results starting from a position.
		/// </summary>
		/// <param name="offset">The position of the first result.</param>
		public void AddOffset(int offset)
		{
			RequestData.AddRequestParameter("offset", offset);
		}

		/// <summary>
		/// Only return users with the given name.
		/// </summary>
		/// <param name="name">The user name.</param>
		public void AddName(string name)
		{
			RequestData.AddRequestParameter("name", name);
		}

		/// <summary>
		/// Only the "others" list inside "users" is returned.
		/// </summary>
		internal override object ConvertResults(JObject jObject)
		{
			var users = jObject["users"] as JObject;
			return users.JObjectsToList("others", t => new SellarioUserData(t));
		}
	}
}
