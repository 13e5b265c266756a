using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Elnerex.Wildcat.RestClient
{
    /// <summary>
    /// Serializes request data into JSON content.
    /// </summary>
    internal static class HttpContentUtilities
    {
        public static HttpContent CreateJsonContent(object data)
        {
            return CreateJsonContent(data, true);
        }

        /// <summary>
        /// With escapeStrings false, string values are written between quotes as they are, for
        /// callers that have already escaped backslashes and quotes themselves.
        /// </summary>
        public static HttpContent CreateJsonContent(object data, bool escapeStrings)
        {
            var json = escapeStrings
                ? JsonConvert.SerializeObject(data)
                : JsonConvert.SerializeObject(data, new EscapedStringConverter());
            return new StringContent(json, Encoding.UTF8, "application/json");
        }

        private class EscapedStringConverter : JsonConverter
        {
            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(string);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteRawValue("\"" + value + "\"");
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
