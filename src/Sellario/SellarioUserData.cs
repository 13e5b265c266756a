using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;
using System;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// These strings are the service's wire names for UserRole, used in both directions.
	/// </summary>
	internal static class UserRoleExtensions
	{
		private const string _basic = "basic";
		private const string _pro = "pro";

		/// <summary>
		/// Undefined has no wire name and returns null.
		/// </summary>
		public static string UserRoleToString(this UserRole role)
		{
			switch(role)
			{
			    case UserRole.Basic:
				    return _basic;
			    case UserRole.Pro:
				    return _pro;
			}
			return null;
		}

		/// <summary>
		/// A null or unrecognised role string gives Undefined instead of throwing.
		/// </summary>
		public static UserRole UserRoleFromString(this string roleString)
		{
			switch(roleString)
			{
				case _basic:
					return UserRole.Basic;
				case _pro:
					return UserRole.Pro;
                default:
                    return UserRole.Undefined;
			}
		}
	}
	
	/// <summary>
	/// Wrapper for a Sellario user.
	/// </summary>
	public class SellarioUserData
	{
		/// <summary>
		/// The same constructor reads user objects from every reply type; "id" and "created_at"
		/// must be present or their casts throw.
		/// </summary>
		internal SellarioUserData(JObject jObject)
		{
			Id = (int)jObject["id"];
			Name = (string)jObject["name"];
			Path = (string)jObject["path"];
			Email = (string)jObject["email_address"];
			string userRole = (string)jObject["role"];
			Role = userRole.UserRoleFromString();
			CreatedAt = (DateTime)jObject["created_at"];
		}

		/// <summary>
		/// The user's Id.
		/// </summary>
		public int Id { get; private set; }
		/// <summary>
		/// The user's name.
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// The path to this user.
		/// </summary>
		public string Path { get; private set; }
		/// <summary>
		/// The user's email.
		/// </summary>
		public string Email { get; private set; }
		/// <summary>
		/// The user's role.
		/// </summary>
		public UserRole Role { get; private set; }
		/// <summary>
		/// The date this user was created on.
		/// </summary>
		public DateTime CreatedAt { get; private set; }
	}
}
