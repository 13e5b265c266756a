using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for a request to create a new project.
	/// </summary>
	public sealed class CreateProjectRequest : SellarioRequest<JObject>
	{
		/// <summary>
		/// Create a new request for the given project name.
		/// </summary>
		/// <param name="projectName">The name of the new project.</param>
		/// <param name="callbacks">Callbacks for handling success and error requests, may be null.</param>
		public CreateProjectRequest(string projectName, RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
			// The endpoint is singular "/project" when creating, while listing uses "/projects".
			RequestData = new SellarioRequestData("/project", "POST");
			RequestData.AddRequestParameter("name", projectName);
		}

		/// <summary>
		/// The reply nests the new project under "project".
		/// </summary>
		internal override object ConvertResults(JObject jObject)
		{
			var project = jObject["project"] as JObject;
			return new SellarioProjectData(project);
		}
	}
}
