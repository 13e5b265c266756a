/*
 * Builds a folder record from a server JSON object on top of the shared WildcatRecord fields,
 * adding the file and subfolder counts and an optional numeric project id.
 */
using System;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    [DataContract]
    public class WildcatFolder : WildcatRecord
    {
        public WildcatFolder() { }

        internal WildcatFolder(JObject jObject) : base(jObject)
        {
            FileCount = (int)jObject["fileCount"];
            SubFolderCount = (int)jObject["subFolderCount"];

            // An absent projectId, a JSON null or an empty string each leave ProjectId null.
            // Otherwise the value's text is parsed, so "42" or 42 both give 42, and non-numeric
            // text throws FormatException.
            JValue projId = jObject["projectId"] as JValue;
            if (projId != null && projId.Value != null)
            {
                string projIdString = (string)projId;
                if (!string.IsNullOrEmpty(projIdString))
                {
                    ProjectId = Convert.ToInt32(projIdString);
                }
            }
        }

        [DataMember]
        public int FileCount { get; set; }

        [DataMember]
        public int SubFolderCount { get; set; }

        [DataMember]
        public int? ProjectId { get; set; }
    }

}
