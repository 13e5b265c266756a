using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>A virtual base for all rename requests</summary>
	public abstract class WildcatRenameRecordRequest : RestRequest<JObject>
	{
		private const string _basePath = "api/items";
		private readonly string _recordId;
		private readonly string _newName;

		/// <summary>Initializes a new instance of the <see cref="WildcatRenameRecordRequest"/> class.</summary>
		/// <param name="recordId">The unique ID of the record to be renamed.</param>
		/// <param name="newName">The new name for the record.</param>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
		protected WildcatRenameRecordRequest(string recordId, string newName, RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
			_recordId = recordId;
			_newName = newName;
		}

		/// <summary>Gets the URL.</summary>
		internal override string Url
		{
			// Example: record id "abc" gives api/items/abc, updated with PUT.
			get { return new UrlQueryBuilder(_basePath).AppendPath(_recordId).Url; }
		}

		/// <summary>Gets the HTTP method.</summary>
		internal override HttpMethod HttpMethod
		{
			get { return HttpMethod.Put; }
		}

		/// <summary>Create the HttpContent, if any, for the request.</summary>
		/// <returns>An <see cref="HttpContent"/> or NULL</returns>
		protected override HttpContent CreateContent()
		{
			// The only field sent is the new name; the server returns the updated record.
			var requestData = new { name = _newName };
			return HttpContentUtilities.CreateJsonContent(requestData);
		}
	}

    /// <summary>Renames a file.</summary>
	public class WildcatRenameFileRequest : WildcatRenameRecordRequest
	{
		/// <summary>Initializes a new instance of the <see cref="WildcatRenameFileRequest" /> class.</summary>
		/// <param name="fileId">The unique ID of the file to be renamed.</param>
		/// <param name="newName">The new name for the file</param>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
		public WildcatRenameFileRequest(string fileId, string newName, RestRequestCallbacks callbacks = null)
            : base(fileId, newName, callbacks)
    	{
	    }

        /// <summary>Converts the JSON results into the result type.</summary>
        /// <param name="jObject">The incoming JSON object</param>
        /// <returns>An object of the appropriate type.</returns>
        internal override object ConvertResults(JObject jObject)
        {
            return new WildcatFile(jObject);
        }
    }

}
