using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>Models the results of a soft-delete, undelete, or destroy (hard-delete) operation</summary>
	public class DeleteWildcatRecordsResults
	{
		/// <summary>
		/// Both lists come from the server's arrays of item IDs.
		/// </summary>
		internal DeleteWildcatRecordsResults(JObject jObject)
		{
			SuccessfulItems = jObject.JTokensToList<string>("successfulItems");
			FailedItems = jObject.JTokensToList<string>("failedItems");
		}

		/// <summary>Contains a list IDs that were successfully deleted</summary>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Want to allow direct element access.")]
		public List<string> SuccessfulItems { get; private set; }

		/// <summary>Contains a list IDs that were NOT successfully deleted.</summary>
		public List<string> FailedItems { get; private set; }
	}

	/// <summary>A virtual base class for all Wildcat rest requests that result in a <see cref="DeleteWildcatRecordsResults"/> result.</summary>
	public abstract class WildcatDeleteRecordRequestBase : RestRequest<JObject>
	{
		private const string _basePath = "api/items";
		private readonly string _itemId;

		/// <summary>Initializes a new instance of the <see cref="WildcatDeleteRecordRequestBase"/> class.</summary>
		/// <param name="itemId">The unique ID of the item/record being deleted</param>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
		protected WildcatDeleteRecordRequestBase(string itemId, RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
			_itemId = itemId;
		}

		/// <summary>Gets the base URL path.</summary>
		protected string BasePath
		{
			get { return _basePath; }
		}

		/// <summary>Gets the HTTP method.</summary>
		internal override HttpMethod HttpMethod
		{
			// Delete, undelete and destroy all use PUT with an ID list body; only the last path
			// segment tells them apart.
			get { return HttpMethod.Put; }
		}

		/// <summary>Create the HttpContent, if any, for the request.</summary>
		/// <returns>An <see cref="HttpContent"/> or NULL</returns>
		protected override HttpContent CreateContent()
		{
			// The API takes a list of IDs, but each request sends exactly one.
			var idList = new List<string> { _itemId };
			return HttpContentUtilities.CreateJsonContent(idList);
		}

		/// <summary>Converts the JSON results into the result type.</summary>
		/// <param name="jObject">The incoming JSON object</param>
		/// <returns>An object of the appropriate type.</returns>
		internal override object ConvertResults(JObject jObject)
		{
			return new DeleteWildcatRecordsResults(jObject);
		}
	}

	/// <summary>Soft deletes a file or folder.</summary>
    public sealed class WildcatDeleteRecordRequest : WildcatDeleteRecordRequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WildcatDeleteRecordRequest" /> class.
        /// </summary>
        /// <param name="itemId">The unique ID of the item/record being deleted</param>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
		public WildcatDeleteRecordRequest(string itemId, RestRequestCallbacks callbacks = null)
            : base(itemId, callbacks)
        {
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        internal override string Url
        {
            // Soft delete; the item can be restored later with WildcatUndeleteRecordRequest.
            get { return new UrlQueryBuilder(BasePath).AppendPath("delete"); }
        }
	}

	/// <summary>
	/// Performs an 'undelete' operation on soft deleted file or folder.
	/// </summary>
    public sealed class WildcatUndeleteRecordRequest : WildcatDeleteRecordRequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WildcatUndeleteRecordRequest" /> class.
        /// </summary>
        /// <param name="itemId">The unique ID of the item/record being undeleted</param>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
		public WildcatUndeleteRecordRequest(string itemId, RestRequestCallbacks callbacks = null)
            : base(itemId, callbacks)
        {
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        internal override string Url
        {
            get { return new UrlQueryBuilder(BasePath).AppendPath("undelete"); }
        }
	}

	/// <summary>
	/// Hard deletes an item.
	/// </summary>
    public sealed class WildcatDestroyRecordRequest : WildcatDeleteRecordRequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WildcatDestroyRecordRequest" /> class.
        /// </summary>
        /// <param name="itemId">The unique ID of the item/record being destroyed</param>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
		public WildcatDestroyRecordRequest(string itemId, RestRequestCallbacks callbacks = null)
            : base(itemId, callbacks)
        {
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        internal override string Url
        {
            // Hard delete; unlike "delete" there is no matching undelete.
            get { return new UrlQueryBuilder(BasePath).AppendPath("destroy"); }
        }
	}
}
