using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>Wraps the POST /api/items/{file_id}/contents API for updating the contents of a file.</summary>
	public class WildcatUpdateContentRequest : RestRequest<JObject>
	{
		private const string _basePath = "api/items";
		private readonly string _fileId;
		private readonly string _filePath;
		private readonly int _syncVersion;

		/// <summary>Creates a request for updating the contents of a file.</summary>
		/// <param name="fileId">The ID of the file to update</param>
		/// <param name="filePath">The device path of the file to upload</param>
		/// <param name="syncVersion">The current version of the file being updated</param>
		/// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
		public WildcatUpdateContentRequest(string fileId, string filePath, int syncVersion, RestRequestCallbacks callbacks = null)
			: base(callbacks)
		{
			_fileId = fileId;
			_filePath = filePath;
			_syncVersion = syncVersion;
		}

		internal override string Url
		{
			// Example: file id "abc" gives api/items/abc/contents.
			get { return new UrlQueryBuilder(_basePath).AppendPath(_fileId).AppendPath("contents").Url; }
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
			MultipartFormDataContent content;
			MultipartFormDataContent multipartContent = null;
			try
			{
				// add http content for the upload file
				multipartContent = new MultipartFormDataContent();
				// Sent so the server can detect that the file changed since this version was read.
				multipartContent.AddStringConent(_syncVersion.ToString(), "syncVersion");
				multipartContent.AddFileContent(_filePath);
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
