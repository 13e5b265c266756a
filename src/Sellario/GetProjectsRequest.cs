using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for the results of a GetProjectsRequest.
	/// </summary>
	public class GetProjectsRequestResults
	{
		/// <summary>
		/// Both lists are read from the object found under "projects".
		/// </summary>
		public GetProjectsRequestResults(JObject jObject)
		{
			FavoriteProjects = jObject.JObjectsToList("favorites", t => new SellarioProjectData(t));
			OtherProjects = jObject.JObjectsToList("others", t => new SellarioProjectData(t));
		}
		
		/// <summary>
		/// A list of projects the user has marked as "favorites".
		/// </summary>
		public List<SellarioProjectData> FavoriteProjects { get; private set; }
		/// <summary>
		/// A list of projects the user is not or has not yet marked as a favorite.
		/// </summary>
		public List<SellarioProjectData> OtherProjects { get; private set; }
	}
	
	/// <summary>
	/// Wrapper for a request to get all project information for the logged in user.
	/// </summary>
	public sealed class GetProjectsRequest : SellarioRequest<JObject>
	{
		/// <summary>
		/// Create a new request.
		/// </summary>
		/// <param name="callbacks">Callbacks for handling success and error requests, may be null.</param>
		public GetProjectsRequest(RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
			// No parameters are needed; the service returns the projects of the logged-in user.
			RequestData = new SellarioRequestData("/projects", "GET");
		}

		/// <summary>
		/// The reply holds favorites and others under "projects".
		/// </summary>
		internal override object ConvertResults(JObject jObject)
		{
			var projects = jObject["projects"] as JObject;
			return new GetProjectsRequestResults(projects);
		}
	}
}
