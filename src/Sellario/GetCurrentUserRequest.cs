using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for the response to a GetCurrentUserRequest.
	/// </summary>
	public class GetCurrentUserResponseData
	{
		/// <summary>
		/// The current user and their connections are read from the same object.
		/// </summary>
		internal GetCurrentUserResponseData(JObject jObject)
		{
			CurrentUser = new SellarioUserData(jObject);

			// If "connections" is missing, this gives null, which is then passed on for both
			// lists.
			var connections = jObject["connections"] as JObject;
			Favorites = connections.JObjectsToList("favorites", t => new SellarioUserData(t));
			Others = connections.JObjectsToList("others", t => new SellarioUserData(t));
		}

		/// <summary>
		/// The user object for the current user.
		/// </summary>
		public SellarioUserData CurrentUser { get; private set; }
		/// <summary>
		/// A list of favorited users.
		/// </summary>
		public List<SellarioUserData> Favorites { get; private set; }
		/// <summary>
		/// A list of all other users.
		/// </summary>
		public List<SellarioUserData> Others { get; private set; }
	}

	/// <summary>
	/// Wrapper for a request to get information about the currently logged in user.
	/// </summary>
	public sealed class GetCurrentUserRequest : SellarioRequest<JObject>
	{
		/// <summary>
		/// Create a new request.
		/// </summary>
		/// <param name="callbacks">Callbacks for handling success and error requests, may be null.</param>
		public GetCurrentUserRequest(RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
			RequestData = new SellarioRequestData("/user", "GET");
			// The attributes parameter asks for the connection lists that the response constructor
			// reads.
			RequestData.AddRequestParameter("version", 1);
			RequestData.AddRequestParameter("attributes", "favorite_connections,other_connections");
		}

		internal override object ConvertResults(JObject jObject)
		{
			// The user data sits under "user" in the reply.
			var user = jObject["user"] as JObject;
			return new GetCurrentUserResponseData(user);
		}
	}
}
