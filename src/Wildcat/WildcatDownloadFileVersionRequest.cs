/*
 * Downloads the contents of one file version to a local path with a GET on
 * api/items/version/{versionId}/contents. Instead of converting JSON, it overrides
 * ProcessResponseAsync and hands the raw response content and the target path to a FileDownloader,
 * whose task result becomes the request's result.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatDownloadFileVersionRequest : RestRequest
    {
        private const string _basePath = "api/items/version";

        private readonly string _versionId;
        private readonly string _filePath;

        public WildcatDownloadFileVersionRequest(string versionId, string filePath, RestRequestCallbacks callbacks = null) : base(callbacks)
        {
            _versionId = versionId;
            _filePath = filePath;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Get; }
        }

        internal override string Url
        {
            get { return new UrlQueryBuilder(_basePath).AppendPath(_versionId, "contents").Url; }
        }

        private readonly FileDownloader _fileDownloader = new FileDownloader();
        /// <summary>
        /// Reads Response, so it only works once the response has been received.
        /// </summary>
        protected override Task<object> ProcessResponseAsync()
        {
            return _fileDownloader.DownloadAsync(Response.Content, _filePath);
        }


    }
}
