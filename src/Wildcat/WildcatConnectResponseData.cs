using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>
	/// Models the response data as returned by <see cref="WildcatConnectRequest"/>
	/// </summary>
	public class WildcatConnectResponseData
	{
		/// <summary>
		/// Throws if "accounts" is missing, since the JArray would be null inside foreach.
		/// </summary>
		internal WildcatConnectResponseData(JObject jObject)
		{
			Accounts = new Dictionary<WildcatAccount, string>();
			User = new WildcatUser(jObject);
			MjSessionId = (string)jObject["mjSessionId"];
			var jArray = (JArray)jObject["accounts"];
			foreach (JToken accountToken in jArray)
			{
				var account = new WildcatAccount(accountToken as JObject);
				// Keyed by the account object, so Add throws on an equal key; with default
				// equality every new instance is distinct.
				Accounts.Add(account, account.AccountRole);
			}
		}

		/// <summary>Gets the session ID.</summary>
		[SuppressMessage("Microsoft.Design", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Maps to REST.")]
		public string MjSessionId { get; private set; }

		/// <summary>Gets the user.</summary>
		public WildcatUser User { get; private set; }

		/// <summary>Gets the accounts with the user's role in each.</summary>
		public Dictionary<WildcatAccount, string> Accounts { get; private set; }
	}
}
