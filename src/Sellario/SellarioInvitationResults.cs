using System.Collections.Generic;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for a single Sellario invitation.
	/// </summary>
	public class SellarioInvitation
	{
		/// <summary>
		/// "accepted" must be a JSON boolean, otherwise the cast throws.
		/// </summary>
		internal SellarioInvitation(JObject jObject)
		{
			Accepted = (bool)jObject["accepted"];
			Invitee = new SellarioUserData(jObject["invitee"] as JObject);
			Path = (string)jObject["path"];
			PersonalizedMessage = (string)jObject["personalized_message"];
		}

		/// <summary>
		/// Whether the invitation was accepted.
		/// </summary>
		public bool Accepted { get; private set; }
		/// <summary>
		/// The invited user.
		/// </summary>
		public SellarioUserData Invitee { get; private set; }
		/// <summary>
		/// The path to the invitation.
		/// </summary>
		public string Path { get; private set; }
		/// <summary>
		/// The message sent with the invitation.
		/// </summary>
		public string PersonalizedMessage { get; private set; }
	}

	/// <summary>
	/// Wrapper for the results of a CreateInvitationsRequest.
	/// </summary>
	public class SellarioInvitationResults
	{
		/// <summary>
		/// Each named list is read from this object; the invalid addresses are nested one level
		/// down under "warnings".
		/// </summary>
		internal SellarioInvitationResults(JObject jObject)
		{
			Actor = new SellarioUserData(jObject["actor"] as JObject);
			Invitations = jObject.JObjectsToList("invitations", t => new SellarioInvitation(t));
			Invitees = jObject.JObjectsToList("invitees", t => new SellarioUserData(t));
			ExistingUsers = jObject.JObjectsToList("existing_users", t => new SellarioUserData(t));

			// If "warnings" is missing, this gives null, which is then passed on for the invalid
			// address list.
			var warnings = jObject["warnings"] as JObject;
			InvalidEmails = warnings.JTokensToList<string>("invalid_emails");
		}

		/// <summary>
		/// The user who sent the invitations.
		/// </summary>
		public SellarioUserData Actor { get; private set; }
		/// <summary>
		/// A list of the invited users.
		/// </summary>
		public List<SellarioUserData> Invitees { get; private set; }
		/// <summary>
		/// A list of email addresses that were rejected as invalid.
		/// </summary>
		public List<string> InvalidEmails { get; private set; }
		/// <summary>
		/// A list of the created invitations.
		/// </summary>
		public List<SellarioInvitation> Invitations { get; private set; }
		/// <summary>
		/// A list of invited users that already existed.
		/// </summary>
		public List<SellarioUserData> ExistingUsers { get; private set; }
	}
}
