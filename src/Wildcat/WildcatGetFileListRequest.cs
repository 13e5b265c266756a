/*
 * Lists the files in one folder by reusing the generic record-list request. It supplies file as
 * the type filter value and builds each array element as a WildcatFile.
 */
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;


using System.Net.Http;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public class WildcatGetFileListRequest : WildcatGetRecordListRequest<WildcatFile>
    {
        public WildcatGetFileListRequest(string parentFolderId, bool showDeleted = false,
            RestRequestCallbacks callbacks = null) : base(parentFolderId, showDeleted, callbacks)
        {
        }

        protected override WildcatFile CreateRecord(JObject jObject)
        {
            return new WildcatFile(jObject);
        }

        protected override string RecordType
        {
            get { return "file"; }
        }
    }

}
