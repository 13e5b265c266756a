/*
 * Narrows the base request to JSON responses. It reads the body as a JArray or JObject according
 * to T, can log the raw JSON at debug level, and passes it to ConvertResults, whose return value
 * becomes the request's result.
 */
namespace Elnerex.Wildcat.RestClient
{
    using Elnerex.IO.Log;
    using Newtonsoft.Json.Linq;
    using System.Threading.Tasks;

    public abstract class RestRequest<T> : RestRequest where T : class
    {
        protected RestRequest(RestRequestCallbacks callbacks) : base(callbacks)
        {
        }

        /// <summary>
        /// The category (e.g. Json, Xml, etc) to use for debug-level logging of
        /// Json response data. If not set, no debug-level logging data will be
        /// recorded.
        /// </summary>
        public string LogJsonCategory { get; set; }

        protected override Task<object> ProcessResponseAsync()
        {
            // T must be exactly JArray or JObject.
            if (typeof(T) == typeof(JArray))
            {
                return Response.Content.ReadAsJArrayAsync().ContinueWith(t =>
                {
                    LogJsonData(t.Result);
                    // The cast cannot fail here because T was just matched.
                    return ConvertResults(t.Result as T);
                });
            }
            if (typeof(T) == typeof(JObject))
            {
                return Response.Content.ReadAsJObjectAsync().ContinueWith(t =>
                {
                    LogJsonData(t.Result);
                    return ConvertResults(t.Result as T);
                });
            }

            // For any other T no task is returned.
            return null;
        }
        
        private void LogJsonData(JToken jToken)
        {
            // Debug logging is switched on just by a non-empty category.
            if (!string.IsNullOrEmpty(LogJsonCategory))
            {
                new RestRequestLogRecord(this, "Json response data")
                    .AppendRequestData()
                    .Append("\r\n" + jToken, true)
                    .LogDebugData();
            }
        }

        /// <summary>
        /// A returned RestRequestError would be treated as a failure by the base class, since it
        /// classifies results by type.
        /// </summary>
        internal abstract object ConvertResults(T response);
    }
}
