/*
 * Renames a folder through the generic rename request and adds only the conversion of the reply
 * into a WildcatFolder. The fileId parameter is passed on as the folder's id.
 */
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatRenameFolderRequest : WildcatRenameRecordRequest
    {
        public WildcatRenameFolderRequest(string fileId, string newName, RestRequestCallbacks callbacks = null)
            : base(fileId, newName, callbacks)
        {
        }

        internal override object ConvertResults(JObject jObject)
        {
            return new WildcatFolder(jObject);
        }
    }
}
