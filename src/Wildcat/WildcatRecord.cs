using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>
	/// A base class for <see cref="WildcatFolder"/> and <see cref="WildcatFile"/>.
	/// </summary>
	[DataContract]
	public abstract class WildcatRecord
	{
		/// <summary>Prevent a default instance of the WildcatRecord class from being created. This class doesn't really
		/// do anything on its own, it's designed to be derived from.</summary>
		protected WildcatRecord()
		{
			
		}

		/// <summary>Initializes a new instance of the <see cref="WildcatRecord"/> class from a Wildcat server response</summary>
		/// <param name="jObject">A JSON object.</param>
		internal WildcatRecord(JObject jObject)
		{
			// String fields may be absent and become null, but the bool and long casts throw if
			// softDeleted or size is missing.
			Id = (string)jObject["id"];
			ParentId = (string)jObject["parentId"];
			AccountRefId = (string)jObject["accountRefId"];
			// Path is read from "parentPath", not "path".
			Path = (string)jObject["parentPath"];
			Name = (string)jObject["name"];
			CreatedBy = (string)jObject["createdBy"];
			ModifiedBy = (string)jObject["modifiedBy"];
			SoftDeleted = (bool)jObject["softDeleted"];
			Size = (long)jObject["size"];
			CreatedDate = jObject["createdDate"].ToDateTime();
			ModifiedDate = jObject["modifiedDate"].ToDateTime();
			Permissions = jObject.JTokensToList<string>("permissions");
			Veto = jObject.JTokensToList<string>("veto");
			Tags = jObject.JTokensToList<string>("tags");
		}

		/// <summary>Gets the unique id of the record.</summary>
		[DataMember]
		public string Id { get; set; }

		/// <summary>Gets or sets the unique id of the parent record.</summary>
		[DataMember]
		public string ParentId { get; set; }

		/// <summary>Gets or sets the reference id of the account associated with the record with regards to authorization.</summary>
		[DataMember]
		public string AccountRefId { get; set; }

		/// <summary>Gets or sets the path of the record.</summary>
		[DataMember]
		public string Path { get; set; }

		/// <summary>Gets or sets the name of the record.</summary>
		[DataMember]
		public string Name { get; set; }

		/// <summary>Gets or sets the email of the user who created the record.</summary>
		[DataMember]
		public string CreatedBy { get; set; }

		/// <summary>Gets or sets the email of the user who last changed the record.</summary>
		[DataMember]
		public string ModifiedBy { get; set; }

		/// <summary>Gets or sets the date the record was created.</summary>
		[DataMember]
		public DateTime CreatedDate { get; set; }

		/// <summary>Gets or sets the date the record was last changed.</summary>
		[DataMember]
		public DateTime ModifiedDate { get; set; }

		/// <summary>Gets or sets a flag indicating if the record was deleted.</summary>
		[DataMember]
		public bool SoftDeleted { get; set; }

		/// <summary>Gets or sets the size of the record.</summary>
		[DataMember]
		public long Size { get; set; }

		/// <summary>Gets a list of permissions the logged in user has for this item.</summary>
		/// <remarks>Permissions are immutable and regenerated every time an item is retrieved based on the role the user has on the item's account.</remarks>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Want to allow direct element access.")]
		[DataMember]
		public List<string> Permissions { get; set; }

		/// <summary>Gets a list of permissions from the user's groups.</summary>
		/// <remarks>This is the complement to the user's permissions attribute that is returned with file and directory. This attribute represents that list of permissions the user does not have.</remarks>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Want to allow direct element access.")]
		public List<string> Veto { get; set; }

		/// <summary> Returns a list of tag commands that can be used to modify the tags associated with this item.</summary>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Want to allow direct element access.")]
		[DataMember]
		public List<string> Tags { get; set; }

		/// <summary>Called when deserializing occurs.</summary>
		/// <param name="context">The streaming context</param>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			// Runs before data contract deserialization so the lists are never null, even when a
			// member was not serialized; Veto has no DataMember and stays empty.
			Permissions = new List<string>();
			Veto = new List<string>();
			Tags = new List<string>();
		}
	}
}
