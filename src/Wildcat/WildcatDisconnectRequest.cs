using System.Net.Http;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	internal class WildcatDisconnectRequest : RestRequest
	{
		/// <summary>
		/// Same path as the connect request; the DELETE method is what ends the session.
		/// </summary>
		private const string _authenticateUrl = "api/authenticate";

		/// <summary>
		/// Initializes a new instance of the <see cref="WildcatDisconnectRequest"/> class.
		/// </summary>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
		public WildcatDisconnectRequest(RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
		}

		internal override string Url
		{
			get { return _authenticateUrl; }
		}

		internal override HttpMethod HttpMethod
		{
			get { return HttpMethod.Delete; }
		}
	}
}
