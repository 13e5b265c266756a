/*
 * Builds one log line step by step and sends it to the writer shared by all records, or to Trace
 * when no writer has been set. Initialize must come first, because the Append and Log methods use
 * the builder it creates.
 */
using System.Diagnostics;
using System.Text;

namespace Elnerex.Wildcat.RestClient
{
    class LogRecord : ILogRecord
    {
        /// <summary>
        /// Static, so setting LogWriter once redirects every record in the process.
        /// </summary>
        private static ILogWriter _logWriter;

        private StringBuilder _message;

        public static ILogWriter LogWriter
        {
            set { _logWriter = value; }
        }

        public ILogRecord Initialize(string message)
        {
            _message = new StringBuilder(message);
            return this;
        }

        public ILogRecord Append(string name, object value, bool addDelimeter = true)
        {
            if (addDelimeter)
            {
                _message.Append(",");
            }
            // With the delimiter, Initialize("Start").Append("Id", 5) gives "Start, Id = 5";
            // without it the text is "Start Id = 5".
            _message.Append(" " + name + " = " + value);
            return this;
        }

        /// <summary>
        /// Appends bare text preceded by ", ", or by a single space when addDelimeter is false.
        /// </summary>
        public ILogRecord Append(string item, bool addDelimeter = true)
        {
            if (addDelimeter)
            {
                _message.Append(", " + item);
            }
            else
            {
                _message.Append(" " + item);
            }
            return this;
        }

        public void LogInfo()
        {
            var logText = _message.ToString();
            if (_logWriter != null)
            {
                _logWriter.LogInfo(logText);
            }
            else
            {
                Trace.WriteLine(logText);
            }
        }

        public void LogDebugData()
        {
            var logText = _message.ToString();
            if (_logWriter != null)
            {
                _logWriter.LogDebugData(logText);
            }
            else
            {
                Trace.WriteLine(logText);
            }
        }

        public void LogError()
        {
            var logText = _message.ToString();
            if (_logWriter != null)
            {
                _logWriter.LogError(logText);
            }
            else
            {
                Trace.WriteLine(logText);
            }
        }
    }
}
