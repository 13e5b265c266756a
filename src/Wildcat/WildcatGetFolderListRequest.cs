/*
 * Lists the subfolders of one folder through the generic record-list request. It supplies folder
 * as the type filter, builds each array element as a WildcatFolder and passes showDeleted through
 * unchanged.
 */
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public class WildcatGetFolderListRequest : WildcatGetRecordListRequest<WildcatFolder>
    {
        public WildcatGetFolderListRequest(string parentFolderId, bool showDeleted = false,
            RestRequestCallbacks callbacks = null)
            : base(parentFolderId, showDeleted, callbacks)
        {
        }

        protected override WildcatFolder CreateRecord(JObject jObject)
        {
            return new WildcatFolder(jObject);
        }

        protected override string RecordType
        {
            get { return "folder"; }
        }
    }
}
