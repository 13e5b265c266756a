/*
 * Defines the file-version model and a request that creates a new version of a file. The request
 * POSTs a JSON body holding only the description to api/items/version followed by the file id, and
 * ConvertResults turns the server's JSON reply into a WildcatFileVersion.
 */
using System;
using System.Dynamic;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Extensions;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    /// <summary>
    /// Data-contract model of one file version: the public parameterless constructor and settable
    /// members let a serializer create it, while the internal constructor fills it from a server
    /// reply.
    /// </summary>
    [DataContract]
    public class WildcatFileVersion
    {
        public WildcatFileVersion()
        {
        }

        internal WildcatFileVersion(JObject jObject)
        {
            FileId = (string) jObject["fileId"];
            VersionId = (string) jObject["versionId"];
            VersionNumber = (string) jObject["versionNumber"];
            VersionDescription = (string) jObject["versionDescription"];
            VersionCreatedBy = (string) jObject["versionCreatedBy"];
            // The creation date is the only non-string field and goes through the ToDateTime
            // extension rather than a cast.
            VersionCreatedDate = jObject["versionCreatedDate"].ToDateTime();
        }

        [DataMember]
        public string FileId { get; set; }

        [DataMember]
        public string VersionId { get; set; }

        [DataMember]
        public string VersionNumber { get; set; }

        [DataMember]
        public string VersionDescription { get; set; }

        [DataMember]
        public string VersionCreatedBy { get; set; }

        [DataMember]
        public DateTime VersionCreatedDate { get; set; }
    }

    public sealed class WildcatCreateFileVersionRequest : RestRequest<JObject>
    {
        private const string _basePath = "api/items/version";

        private readonly string _fileId;
        private readonly string _description;

        public WildcatCreateFileVersionRequest(string fileId, string description,
            RestRequestCallbacks callbacks = null) : base(callbacks)
        {
            _fileId = fileId;
            // Same escaping as the version-description change, backslashes first and then quotes,
            // so a"b\c becomes a\"b\\c.
            _description = description.Replace("\\","\\\\").Replace("\"","\\\"");
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
        }

        internal override string Url
        {
            get { return new Framework.UrlQueryBuilder(_basePath).AppendPath(_fileId).Url; }
        }

        protected override HttpContent CreateContent()
        {
            return HttpContentUtilities.CreateJsonContent(new {description = _description}, false);
        }

        internal override object ConvertResults(JObject jObject)
        {
            return new WildcatFileVersion(jObject);
        }
    }
}
