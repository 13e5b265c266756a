using System.Net.Http;
using System.Threading.Tasks;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary> Wraps the GET /api/items/{file_id}/contents API for downloading a file.</summary>
	public class WildcatDownloadFileRequest : RestRequest
	{
        private const string _basePath = "api/items";
		private readonly string _filePath;
        private readonly string _fileId;
        /// <summary>
        /// One downloader per request; the body is streamed to _filePath instead of being parsed as
        /// JSON.
        /// </summary>
        private readonly FileDownloader _fileDownloader = new FileDownloader();

       /// <summary> Wraps the GET /api/items/{file_id}/contents API for downloading a file.</summary>
        /// <param name="fileId">The ID of file to be downloaded</param>
        /// <param name="filePath">The device path the file is downloaded to</param>
        /// <param name="callbacks">Methods that will be called to notify the caller of the results of the request.</param>
        public WildcatDownloadFileRequest(string fileId, string filePath, RestRequestCallbacks callbacks = null) : base(callbacks)
        {
            _fileId = fileId;
            _filePath = filePath;
        }

		internal override string Url
		{
            get { return new UrlQueryBuilder(_basePath).AppendPath(_fileId).AppendPath("contents"); }
		}

		internal override HttpMethod HttpMethod
		{
			get { return HttpMethod.Get; }
		}

		/// <summary>Process the response</summary>
		/// <returns>An object based on the response, or NULL if not needed</returns>
		protected override Task<object> ProcessResponseAsync()
		{
			// Response must already be set when this runs; the task's result is whatever the
			// downloader yields.
			return _fileDownloader.DownloadAsync(Response.Content, _filePath);
		}
	}
}
