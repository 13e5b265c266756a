/*
 * Appends log lines to files in a folder under the user's Documents, and keeps errors in a file
 * separate from info and debug output. Each write takes a lock, creates the folder if needed,
 * moves the current file aside once it passes the size limit, and then appends. Debug text is
 * masked before it is written. A failure while logging is recorded in a fallback file instead of
 * being thrown.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Elnerex.Wildcat.RestClient
{
    internal partial class LogWriter : ILogWriter
    {
        /// <summary>
        /// Ends with a backslash, so a file name can be joined to the combined path by plain
        /// concatenation.
        /// </summary>
        private const string LogFolderName = @"SellarioRest\Logs\";
        private static readonly string _logPath;
        private const string _logName = @"SellarioRest.log";
        private const string _errorLogName = @"Errors.log";
        /// <summary>
        /// Each instance has its own lock, so it orders only the writes that go through the same
        /// LogWriter object.
        /// </summary>
        private readonly object _fileLock = new object();
        /// <summary>
        /// Counted in bytes, so a file is moved aside once it is larger than about 50 MB.
        /// </summary>
        private const long MaxFileSize = 50000000;

        static LogWriter()
        {
            var documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            _logPath = Path.Combine(documentsFolder, LogFolderName);
        }

        public void LogInfo(string logText)
        {
            WriteToLog(logText, _logName);    
        }

        public void LogDebugData(string logText)
        {
            if (!string.IsNullOrEmpty(logText))
            {
                // The lazy patterns blank everything between "Content = {" and the first "}, H",
                // and everything between "password=" and the first comma; for example,
                // "password=abc, user" becomes "password=        , user".
                logText = Regex.Replace(logText, "Content = {.*?}, H", "Content = {   }, H");
                logText = Regex.Replace(logText, "password=.*?,", "password=        ,");
            }
            WriteToLog(logText, _logName);
        }

        public void LogError(string logText)
        {
            WriteToLog(logText, _errorLogName);
        }

        private void WriteToLog(string logText, string logFileName)
        {
            try
            {
                var logFilePath = _logPath + logFileName;
                var logLine = ConstructLogText(logText);
                lock (_fileLock)
                {
                    if (!Directory.Exists(_logPath))
                    {
                        Directory.CreateDirectory(_logPath);
                    }
                    var logFile = new FileInfo(logFilePath);
                    if (logFile.Exists && logFile.Length > MaxFileSize)
                    {
                        // A GUID is inserted before the extension, so "Errors.log" moves to
                        // "Errors" plus a GUID plus ".log", and the next write starts a new file.
                        var newName = logFile.FullName.Replace(logFile.Extension, "") + Guid.NewGuid() + logFile.Extension;
                        logFile.Open(FileMode.OpenOrCreate, FileAccess.Write).Close();
                        logFile.MoveTo(newName);
                    }
                    using (var writer = new StreamWriter(logFilePath, File.Exists(logFilePath)))
                    {
                        writer.AutoFlush = true;
                        writer.WriteLine(logLine);
                    }
                }
            }
            catch(Exception exc)
            {
                // This is a relative path, so the fallback file lands in the process's current
                // directory.
                using (var writer = new StreamWriter("Elnerex.Wildcat.LogWriter.log_failures.log", true))
                {
                    writer.WriteLine(exc.GetType() + " Message: " + exc.Message + " LogWriter failed");
                }
            }
        }

        private static string ConstructLogText(string logText)
        {
            var requestSenderHash = RequestSender.GetRequestSender().GetHashCode();
            var processId = GetProcessId();
            // Each line begins with the process id, AppDomain id, the sender's hash code, the
            // managed thread id and the local time.
            return "Process: " + processId + " AppDomain: " + AppDomain.CurrentDomain.Id + " RequestSenderHash: " + requestSenderHash +
                                " ThreadHash: " + System.Threading.Thread.CurrentThread.ManagedThreadId + " | " + DateTime.Now + ": " + logText;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetProcessId()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }
    }
}
