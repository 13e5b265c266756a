using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>
	/// Models Wildcat file record as returned by server file responses.
	/// </summary>
	[DataContract]
	public class WildcatFile : WildcatRecord
	{
		/// <summary>Initializes a new instance of the <see cref="WildcatFile"/> class.</summary>
		public WildcatFile()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="WildcatFile"/> class from a Wildcat server response</summary>
		/// <param name="jObject">A JSON object.</param>
		internal WildcatFile(JObject jObject)
			: base(jObject)
		{
			ContentUrl = (string)jObject["contentUrl"];
			// Both casts throw if the field is missing, unlike the string fields.
			CheckedOut = (bool)jObject["checkedOut"];
			SyncVersion = (int)jObject["syncVersion"];

			// Only provide checkout details if the file is checked out.
			if (CheckedOut)
			{
				CheckedOutBy = (string)jObject["checkedOutBy"];
				CheckedOutDate = jObject["checkedOutDate"].ToDateTime();
				CheckoutToken = (string)jObject["checkoutToken"];
				CheckoutUserAgent = (string)jObject["checkoutUserAgent"];
			}
		}

		/// <summary>
		/// Gets or sets the URL for retrieving the associated content of the file record.
		/// </summary> 
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string", Justification = "Required by spec.")]
		[DataMember]
		public string ContentUrl { get; set; }

		/// <summary>
		/// Gets or sets a flag indicating whether or not the record is checked out.
		/// </summary> 
		[DataMember]
		public bool CheckedOut { get; set; }

		/// <summary>
		/// Gets or sets the date when the file was checked out.
		/// </summary> 
		/// <remarks>Only present when CheckedOut is true.</remarks>
		[DataMember]
		public DateTime? CheckedOutDate { get; set; }

		/// <summary>
		/// Gets or sets the email of the user who has checked out the file, or last checked out the file in the case of 
		/// checked in files.
		/// </summary>
		/// <remarks>Only present when CheckedOut is true.</remarks>
		[DataMember]
		public string CheckedOutBy { get; set; }

		/// <summary>
		/// Gets or sets the current sync version of the file content. This value increments each time a new version of the file content is uploaded through add or update content.
		/// </summary>
		[DataMember]
		public int SyncVersion { get; set; }

		/// <summary>
		/// Gets or sets the token that must be submitted with the update content API call to replace the content of the checked out file.
		/// </summary>
		/// <remarks>Only present when CheckedOut is true.</remarks>
		[DataMember]
		public string CheckoutToken { get; set; }

		/// <summary>
		/// Gets or sets the HTTP user agent of the client that checked out the file.
		/// </summary>
		[DataMember]
		public string CheckoutUserAgent { get; set; }
	}
}
