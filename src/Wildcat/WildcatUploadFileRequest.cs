using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>Wraps the POST /api/items API for uploading a file.</summary>
	public class WildcatUploadFileRequest : RestRequest<JObject>
	{
		private const string _basePath = "api/items";
		private readonly string _folderId;
		private readonly string _filePath;
		private readonly string _targetFileName;

		/// <summary>Creates a request for uploading a file.</summary>
		/// <param name="folderId">The ID of the folder to be uploaded to</param>
		/// <param name="filePath">The device path of the file to upload</param>
		/// <param name="targetFileName">The name the file should be uploaded as. If NULL, it will have the same file name as filePath.</param>
		/// <param name="callbacks">Methods to be called when the request completes, fails, or times out.</param>
		public WildcatUploadFileRequest(string folderId, string filePath, string targetFileName, RestRequestCallbacks callbacks = null) : base(callbacks)
		{
			_folderId = folderId;
			_filePath = filePath;
			_targetFileName = targetFileName;
		}

        internal override string Url
        {
            get { return _basePath; }
        }

		internal override HttpMethod HttpMethod
		{
			get { return HttpMethod.Post; }
		}

		/// <summary>Create the HTTP content</summary>
		/// <returns>A Http Content</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "returning from function")]
		protected override HttpContent CreateContent()
		{
			// Ownership pattern: the local is nulled once handed to content, so finally disposes
			// the multipart only when building it threw.
			MultipartFormDataContent content;
			MultipartFormDataContent multipartContent = null;
			try
			{
				// add http content for the upload file
				multipartContent = new MultipartFormDataContent();
				multipartContent.AddStringConent(_folderId, "parentId");
				// The form always marks the upload as type "file".
				multipartContent.AddStringConent("file", "type");
				multipartContent.AddFileContent(_filePath);

				// add http content for the file name if available
				if (!string.IsNullOrEmpty(_targetFileName))
				{
					multipartContent.AddStringConent(_targetFileName, "name");
				}

				content = multipartContent;
				multipartContent = null;
			}
			finally
			{
				if (multipartContent != null)
				{
					multipartContent.Dispose();
				}
			}
			return content;
		}

		internal override object ConvertResults(JObject jObject)
		{
			return new WildcatFile(jObject);
		}
	}
}
