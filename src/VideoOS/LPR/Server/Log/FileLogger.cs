/*
 * Appends timestamped lines to one log file under a lock, then passes each entry to the static
 * LogOccurred event, so a subscriber hears entries from every FileLogger instance. Each call
 * opens, appends to and closes the file, so other processes can read it between writes. IO and
 * access errors on the write are dropped, and the event still fires for that entry.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace VideoOS.LPR.Server.Log
{
    /// <summary>
    /// Writes the server's log file, the file the tray controller's LogFilename setting names, and
    /// raises LogOccurred for each entry.
    /// </summary>
    public class FileLogger
    {
        private readonly string _fileName;
        /// <summary>
        /// Serialises the writers of this instance only. Two FileLogger objects on the same path do
        /// not lock against each other, and FileShare.ReadWrite lets both open the file at once.
        /// </summary>
        private readonly object _lock = new object();

        public enum LogLevel
        {
            Debug,
            Info
        }

        public class LogMessage
        {
            public LogLevel LogLevel { get; set; }
            public DateTime Time { get; set; }
            public string Text { get; set; }

            public override string ToString()
            {
                return Text;
            }
        }

        public class LogEventArgs : EventArgs
        {
            public LogMessage LogMessage { get; set; }
        }

        public static event EventHandler<LogEventArgs> LogOccurred;

        public FileLogger(string fileName)
        {
            _fileName = fileName;
        }

        public void LogInfo(string text)
        {
            Log(LogLevel.Info, text);
        }

        public void LogDebug(string text)
        {
            Log(LogLevel.Debug, text);
        }

        private void Log(LogLevel level, string text)
        {
            var message = new LogMessage { LogLevel = level, Time = DateTime.Now, Text = text };
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
                    using (var stream = new FileStream(_fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                    {
                        writer.WriteLine(message.Time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" + level + "] " + text);
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            // Raised outside the lock and after the write attempt, so handlers run even when the
            // file write failed, and a slow handler can't hold up other writers.
            LogOccurred?.Invoke(this, new LogEventArgs { LogMessage = message });
        }
    }
}
