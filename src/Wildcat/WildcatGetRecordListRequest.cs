/*
 * Shared base for listing the children of a folder. It builds a GET on api/items with parentId and
 * type query items and maps each object of the returned JSON array to a record. Subclasses supply
 * only the type filter, through RecordType, and the record factory, through CreateRecord.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public abstract class WildcatGetRecordListRequest<T> : RestRequest<JArray> where T : WildcatRecord
    {
        private const string _basePath = "api/items";

        private readonly string _parentFolderId;
        private readonly bool _showDeleted;

        protected WildcatGetRecordListRequest(string parentFolderId, bool showDeleted = false,
            RestRequestCallbacks callbacks = null)
            : base(callbacks)
        {
            _parentFolderId = parentFolderId;
            _showDeleted = showDeleted;
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Get; }
        }

        internal override string Url
        {
            get
            {
                var url = new UrlQueryBuilder(_basePath)
                    .AppendQueryItem("parentId", _parentFolderId, true)
                    .AppendQueryItem("type", RecordType);

                // showDeleted=true is appended only when requested; otherwise the query carries
                // just parentId and type.
                if (_showDeleted)
                {
                    url.AppendQueryItem("showDeleted", "true");
                }

                return url.Url;
            }
        }

        protected abstract string RecordType { get; }


        /// <summary>
        /// ConvertResults calls this once per object in the reply array.
        /// </summary>
        protected abstract T CreateRecord(JObject jObject);


        internal override object ConvertResults(JArray jArray)
        {
            return jArray.JObjectsToList(CreateRecord);
        }
    }

}
