using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>
	/// Models a contact object as returned by the server.
	/// </summary>
	public class WildcatContact
	{
		/// <summary>
		/// Missing fields become null rather than throwing, since each string cast of a null token
		/// yields null.
		/// </summary>
		internal WildcatContact(JObject jObject)
		{
			ContactRefId = (string)jObject["contactRefId"];
			FirstName = (string)jObject["firstName"];
			LastName = (string)jObject["lastName"];
			PrimaryEmailAddress = (string)jObject["primaryEmailAddress"];
		}


		/// <summary>Gets the Reference ID of this contact.</summary>
		public string ContactRefId { get; private set; }

		/// <summary>Gets primary email address for the contact.</summary>
		public string PrimaryEmailAddress { get; private set; }

		/// <summary>Gets the first name of the contact.</summary>
		public string FirstName { get; private set; }

		/// <summary>Gets the last name of the contact.</summary>
		public string LastName { get; private set; }
	}
}
