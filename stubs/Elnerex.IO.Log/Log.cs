// Stand-in for the maker's logging library (Elnerex.IO.Log), which no package registry serves:
// only the members the REST client calls.
using System;
using System.Diagnostics;

namespace Elnerex.IO.Log
{
    public enum LogLevel
    {
        Error,
        Informational,
        Debug
    }

    public static class LogFormatter
    {
        public static string LogWithType(LogLevel level, string entry, string type)
        {
            return DateTime.Now.ToString("s") + " [" + level + "] " + type + ": " + entry;
        }

        public static string LogWithDescription(LogLevel level, string entry, string type, string description)
        {
            return LogWithType(level, entry, type) + " - " + description;
        }
    }
}

namespace Elnerex.IO.Log.Client
{
    /// <summary>Writes the entries at or above its level to the trace listeners.</summary>
    public class ClientLogWriter
    {
        public LogLevel Level { get; set; } = LogLevel.Informational;

        public void Log(LogLevel level, string category, Func<string> message)
        {
            if (level <= Level)
            {
                Trace.WriteLine(message(), category);
            }
        }
    }

    /// <summary>The host program sets LogWriter; while it is null nothing is written.</summary>
    public static class ClientLogManager
    {
        public static ClientLogWriter LogWriter { get; set; }
    }
}
