/*
 * Copies an HTTP body into a file and returns a task that completes with null when the copy ends.
 * The file is closed whether or not the copy failed.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Elnerex.Wildcat.RestClient
{
    class FileDownloader : IDisposable
    {
        private FileStream _stream;

        public void Dispose()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        public Task<object> DownloadAsync(HttpContent httpContent, string filePath)
        {
            try
            {
                // FileMode.Create overwrites any existing file at the path.
                _stream = new FileStream(filePath, FileMode.Create);
            }
            catch (Exception e)
            {
                // A failure to open the file comes back as a faulted task rather than being thrown
                // to the caller.
                return TaskUtilities.CreateTaskFromException<object>(e, true);
            }
            return httpContent.CopyToAsync(_stream).ContinueWith(t =>
            {
                Dispose();
                if (t.IsFaulted)
                {
                    // Rethrowing the inner exception faults the returned task with the copy's own
                    // error instead of an outer AggregateException.
                    throw t.Exception.InnerException;
                }
                return (object) null;
            });
        }
    }
}
