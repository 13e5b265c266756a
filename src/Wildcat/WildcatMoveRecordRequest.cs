using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>A virtual base for all move and copy requests</summary>
	public abstract class WildcatMoveRecordRequest<T> : RestRequest<JArray> where T : WildcatRecord
	{
		private const string _basePath = "api/items";
		private readonly string _recordId;
		private readonly string _newRecordName;
		private readonly string _newParentFolderId;

		/// <summary>Initializes a new instance of the <see cref="WildcatMoveRecordRequest{T}"/> class.</summary>
		/// <param name="recordId">The unique ID of the record being moved or copied</param>
		/// <param name="newRecordName">The new name of the record being moved or copied</param>
		/// <param name="newParentFolderId">The parent folder into which to move or copy the record.</param>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
		protected WildcatMoveRecordRequest(string recordId, string newRecordName, string newParentFolderId, RestRequestCallbacks callbacks)
			: base(callbacks)
		{
			_recordId = recordId;
			_newRecordName = newRecordName;
			_newParentFolderId = newParentFolderId;
		}

		internal MultiRecordRequestData RequestData { get; set; }

		/// <summary>Gets the URL.</summary>
		internal override string Url
		{
			get { return _basePath; }
		}

		/// <summary>Gets a value indicating the HTTP request type.</summary>
		internal override HttpMethod HttpMethod
		{
			get { return HttpMethod.Put; }
		}

		/// <summary>Create the HttpContent, if any, for the request.</summary>
		/// <returns>An <see cref="HttpContent"/> or NULL</returns>
		protected override HttpContent CreateContent()
		{
			// Move and copy share one endpoint and differ only by "operation"; items and
			// updatedNames are parallel lists of one entry each.
			var requestObject = new
			{
				operation = Operation,
				toFolderId = _newParentFolderId,
				items = new List<string> { _recordId },
				updatedNames = new List<string> { _newRecordName }
			};
			return HttpContentUtilities.CreateJsonContent(requestObject);
		}

		/// <summary>Convert the request result JSON data into a result object.</summary>
		/// <param name="jArray">The JSON data.</param>
		/// <returns>The result object.</returns>
		internal override object ConvertResults(JArray jArray)
		{
			var files = jArray.JObjectsToList(CreateRecord);
			// Only the first record is returned; an empty array throws here.
			return files[0];
		}

		/// <summary>Creates a T from a JSON object.</summary>
		/// <param name="jObject">The JSON object.</param>
		/// <returns>An instance of T</returns>
		protected abstract T CreateRecord(JObject jObject);

		/// <summary>Gets the operation that is being performed ("move" or "copy").</summary>
		protected abstract string Operation { get; }
	}

	/// <summary>Moves a file from one location to another.</summary>
	public sealed class WildcatMoveFileRequest : WildcatMoveRecordRequest<WildcatFile>
	{
        /// <summary>Moves a file from one location to another.</summary>
        /// <param name="folderId">The ID of the file to be moved</param>
        /// <param name="newFolderName">The name of the file after it is moved.</param>
        /// <param name="newParentFolderId">The folder ID to which to move the file.</param>
        /// <param name="callbacks">Methods to be called when the request completes, fails, or times out.</param>
        public WildcatMoveFileRequest(
			string folderId, string newFolderName, string newParentFolderId, RestRequestCallbacks callbacks = null)
			: base(folderId, newFolderName, newParentFolderId, callbacks)
		{
		}
        /// <summary>
        /// Creates a T from a JSON object.
        /// </summary>
        /// <param name="jObject">The JSON object.</param>
        /// <returns>
        /// An instance of T
        /// </returns>
        protected override WildcatFile CreateRecord(JObject jObject)
        {
            return new WildcatFile(jObject);
        }

		/// <summary>Gets the operation.</summary>
		protected override string Operation
		{
			// Shares the request body with copy; only this value differs.
			get { return "move"; }
		}
		
	}

	/// <summary>Copies a file from one location to another.</summary>
    public sealed class WildcatCopyFileRequest : WildcatMoveRecordRequest<WildcatFile>
	{
        /// <summary>Copies a file from one location to another.</summary>
        /// <param name="folderId">The ID of the file to be copied</param>
        /// <param name="newFileName">The name of the file after it is copied.</param>
        /// <param name="newParentFolderId">The folder ID to which to copy the file.</param>
        /// <param name="callbacks">Methods to be called when the request completes, fails, or times out.</param>
        public WildcatCopyFileRequest(
			string folderId, string newFileName, string newParentFolderId, RestRequestCallbacks callbacks = null)
			: base(folderId, newFileName, newParentFolderId, callbacks)
		{
		}
		
		/// <summary>
		/// Creates a T from a JSON object.
		/// </summary>
		/// <param name="jObject">The JSON object.</param>
		/// <returns>
		/// An instance of T
		/// </returns>
		protected override WildcatFile CreateRecord(JObject jObject)
		{
			return new WildcatFile(jObject);
		}

		/// <summary>Gets the operation.</summary>
		protected override string Operation
		{
			// Same body as move; the server returns the new copy as the first array element.
			get { return "copy"; }
		}
	}
}
