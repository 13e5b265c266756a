/*
 * Moves a folder by specializing the generic move request: it fixes the operation name to move and
 * turns the reply into a WildcatFolder. The constructor forwards the folder id, the new name and
 * the new parent id in that order.
 */
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Elnerex.Wildcat.RestClient.Framework;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public sealed class WildcatMoveFolderRequest : WildcatMoveRecordRequest<WildcatFolder>
    {
        public WildcatMoveFolderRequest(string folderId, string newFolderName, string newParentFolderId, RestRequestCallbacks callbacks = null) : base(folderId, newFolderName, newParentFolderId, callbacks)
        {
        }


        protected override string Operation { get { return "move"; } }


        protected override WildcatFolder CreateRecord(JObject jObject)
        {
            return new WildcatFolder(jObject);
        }
    }
}
