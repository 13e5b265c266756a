using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;
using SerializableDictionary = System.Collections.Generic.Dictionary<string, string>;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>
	/// Connects a user and obtains a session id
	/// </summary>
	internal class WildcatConnectRequest : RestRequest<JObject>
	{
		/// <summary>
		/// Connect and disconnect share this path and differ only by method: POST signs in, DELETE
		/// signs out.
		/// </summary>
		private const string _authenticateUrl = "api/authenticate";
		private readonly string _userId;
		private readonly string _password;

		/// <summary>
		/// Initializes a new instance of the <see cref="WildcatConnectRequest" /> class.
		/// </summary>
		/// <param name="userId">The user id. Usually the user's email.</param>
		/// <param name="password">The users password</param>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
		public WildcatConnectRequest(string userId, string password, RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
			_userId = userId;
			_password = password;
		}

		internal override string Url
		{
			get { return _authenticateUrl; }
		}

		internal override HttpMethod HttpMethod
		{
			get { return HttpMethod.Post; }
		}

		/// <summary>
		/// Disabled so the user id and password in the body never reach the logs.
		/// </summary>
		internal override bool AllowContentLogging
		{
			get { return false; }
		}

		/// <summary>Create the HttpContent, if any, for the request.</summary>
		/// <returns>An <see cref="HttpContent" /> or NULL</returns>
		protected override HttpContent CreateContent()
		{
			var authenticateData = new SerializableDictionary
			{
				{
					"userId", ConvertSpecialCharacters(_userId)
				},
				{
					"password", ConvertSpecialCharacters(_password)
				}
			};
			return HttpContentUtilities.CreateJsonContent(authenticateData, false);
		}

		/// <summary>Converts the JSON results into the result type.</summary>
		/// <param name="jObject">The incoming JSON object</param>
		/// <returns>An object of the appropriate type.</returns>
		internal override object ConvertResults(JObject jObject)
		{
			return new WildcatConnectResponseData(jObject);
		}

		private static string ConvertSpecialCharacters(string inputString)
		{
			// Backslashes are escaped before quotes; reversing the order would double the
			// backslashes added for quotes. Example: a"b becomes a\"b. A null user id or password
			// throws here.
			return inputString.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}
	}
}
