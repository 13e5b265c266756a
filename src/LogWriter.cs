/*
 * Routes REST client error and informational messages to the shared client log writer under the
 * "REST" category, and drops them when no writer has been set.
 */
namespace Elnerex.Wildcat.RestClient
{
    using Elnerex.IO.Log;
    using Elnerex.IO.Log.Client;
    using Newtonsoft.Json.Linq;

    internal partial class LogWriter : ILogWriter
    {
        /// <summary>
        /// Logs at Error level under a fixed entry text, so callers pass only the detail.
        /// </summary>
        public void LogInternalError(string description)
        {
            LogError("REST client internal error", description);
        }

        public void LogError(string entry, string description)
        {
            Log(LogLevel.Error, entry, description);
        }

        public void LogInfo(string entry, string description)
        {
            Log(LogLevel.Informational, entry, description);
        }

        private static void Log(LogLevel logLevel, string entry, string description)
        {
            // The writer is read on each call, so messages logged before a writer is configured
            // are dropped, not queued.
            if (ClientLogManager.LogWriter != null)
            {
                // The text is passed as a delegate rather than a string, so formatting happens
                // only if the writer invokes it.
                ClientLogManager.LogWriter.Log(logLevel, "REST", () => LogFormatter.LogWithDescription(logLevel, entry, "REST", description));
            }
        }

        private static void Log(LogLevel logLevel, string entry)
        {
            if (ClientLogManager.LogWriter != null)
            {
                ClientLogManager.LogWriter.Log(logLevel, "REST", () => LogFormatter.LogWithType(logLevel, entry, "REST"));
            }
        }
    }
}
