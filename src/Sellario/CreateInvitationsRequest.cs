using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Web;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for a request to create new invitations.
	/// </summary>
	public sealed class CreateInvitationsRequest : SellarioRequest<JObject>
	{
		/// <summary>
		/// Create a new request.
		/// </summary>
		/// <param name="emailAddresses">A list of email addresses to send an invitation to.</param>
        /// <param name="message">A message to send with the invitation.</param>
		/// <param name="callbacks">Callbacks for handling success and error requests, may be null.</param>
		public CreateInvitationsRequest(IEnumerable<string> emailAddresses, string message, RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
			// The request data is created first so it exists even when the constructor returns
			// early.
			RequestData = new SellarioRequestData("/invitations", "POST");
			string addresses = string.Join(",", emailAddresses);
			// With no addresses nothing else is added, and the message is dropped as well.
			if (string.IsNullOrEmpty(addresses))
			{
				return;
			}
			RequestData.AddRequestParameter("addresses", addresses);
			// The message is only sent together with at least one address.
			if(string.IsNullOrEmpty(message))
			{
				return;
			}
			// The message is URL-encoded and sent under a key named "_encoded", so it is not sent
			// as plain JSON text.
			message = HttpUtility.UrlEncode(message);
			RequestData.AddRequestParameter("personalized_message_encoded", message);

		}

		/// <summary>
		/// The invitation results sit under "activity" in the reply.
		/// </summary>
		internal override object ConvertResults(JObject jObject)
		{
			var activity = jObject["activity"] as JObject;
			return new SellarioInvitationResults(activity);
		}
	}
}
