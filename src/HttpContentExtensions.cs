/*
 * Reads HTTP bodies as Newtonsoft JSON objects or arrays, and builds multipart form bodies from
 * files and strings. The read helpers return tasks that read the whole stream and then parse it,
 * so a read error and a parse error both end as a faulted task.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Elnerex.Wildcat.RestClient
{
    internal static class HttpContentExtensions
    {
        /// <summary>
        /// Static and shared by all callers, so file parts are added one at a time across threads.
        /// </summary>
        private static readonly object _locker = new object();

        public static Task<JObject> ReadAsJObjectAsync(this HttpContent content)
        {
            return ReadAsync(content, JObject.Parse);
        }

        public static Task<JArray> ReadAsJArrayAsync(this HttpContent content)
        {
            return ReadAsync(content, JArray.Parse);
        }

        public static void AddFileContent(this MultipartFormDataContent content, string filePath)
		{
            lock (_locker)
            {
                Trace.WriteLine("HttpContentExtensions.AddFileContent started");
                var file = new FileInfo(filePath);
                var fileName = file.Name;
                // The whole file is loaded into memory before it is attached.
                var fileContent = File.ReadAllBytes(file.FullName);

                var byteArrayContent = new ByteArrayContent(fileContent);
                byteArrayContent.Headers.Add("Content-Type", "application/binary");

                // The part is always named "contents" and carries only the file's name, not its
                // folder.
                content.Add(byteArrayContent, "contents", fileName);
                Trace.WriteLine("HttpContentExtensions.AddFileContent ended");
            }
		}

		public static void AddStringConent(this MultipartFormDataContent content, string contentString, string name)
		{
			content.Add(new StringContent(contentString), name);
		}

        /// <summary>
        /// The whole body is parsed, so a JSON body may be spread over several lines.
        /// </summary>
        private static Task<T> ReadAsync<T>(HttpContent content, Func<string, T> Parse)
        {
            return content.ReadAsStreamAsync().ContinueWith(x =>
            {
                using (var reader = new StreamReader(x.Result))
                {
                    // x.Result rethrows a failed stream read, which faults the returned task in
                    // the same way a parse error does.
                    return Parse(reader.ReadToEnd());
                }
            });
        }
    }
}
