using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>Returns all available connection contacts</summary>
	public sealed class WildcatGetContactsRequest : RestRequest<JArray>
	{
		/// <summary>
		/// GET with no body; the reply is a JSON array with one object per contact.
		/// </summary>
		private const string _basePath = "api/contacts";

		public WildcatGetContactsRequest(RestRequestCallbacks callbacks)
            : base(callbacks)
        {
        }

        internal override string Url
        {
            get { return _basePath; }
        }

		internal override HttpMethod HttpMethod
		{
			get { return HttpMethod.Get; }
		}

		/// <summary>Converts the JSON results into the result type.</summary>
		/// <param name="jArray">The incoming JSON object</param>
		/// <returns>An object of the appropriate type.</returns>
		internal override object ConvertResults(JArray jArray)
		{
			// Each array element is converted to a WildcatContact; the result is a list.
			return jArray.JObjectsToList(t => new WildcatContact(t));
		}
	}
}
