using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace VideoOS.LPR.Server.TrayController
{
    /// <summary>
    /// Tails a log file. MoreData receives the text appended since the previous read, at most
    /// MaxBytes per read. If the file or its parent directories do not exist yet, it waits for them
    /// to be created.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Using existing code. From XPE team.")]
    public class LogFetch
    {
        /// <summary>
        /// The value returned by a handler is never used by the raiser.
        /// </summary>
        internal delegate bool MoreDataEventHandler(object sender, string newData);

        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "Using existing code. From XPE team.")]
        internal event MoreDataEventHandler MoreData;

        /// <summary>
        /// This value both caps a single read and sizes the read buffer. The default is 16 KiB.
        /// </summary>
        public int MaxBytes
        {
            get
            {
                return _maxBytes;
            }

            set
            {
                _maxBytes = value;
            }
        }

        int _maxBytes = 16 * 1024;

        string _fileName;

        FileSystemWatcher _fileSystemWatcher;

        /// <summary>
        /// Byte offset where the next read starts. Start resets it to 0.
        /// </summary>
        long _previousSeekPosition;

        // This part of the log message will be removed:
        // "    #8E360915FD3179FBCE0002E288B157D056D257620638CDBCE1A9E4E1AF20E0C22570A813F51AC77FC8473B8724CA8D35#"
        // Remove whitespace, " #", the trailing characters in set [0-9][A-F] and a closing "#".
        private readonly Regex _filterChecksum = new Regex(@"\s+#[0-9A-F]{30,}#?$", RegexOptions.CultureInvariant);

        public LogFetch(string fileName)
        {
            _fileName = fileName;
        }

        public void Start()
        {
            FileInfo fileInfo = new FileInfo(_fileName);
            DirectoryInfo currentDirectory = fileInfo.Directory;
            string currentFile = fileInfo.Name;
            // Find lowest existing directory to monitor
            while (!currentDirectory.Exists)
            {
                // The missing directory's name becomes the watcher filter, so its creation fires
                // TargetFileCreated. Start then re-runs one level deeper.
                currentFile = currentDirectory.Name;
                // Step to next parent
                currentDirectory = currentDirectory.Parent;
            }

            _previousSeekPosition = 0;

            // The watcher is reused when TargetFileCreated restarts; only Path and Filter change.
            if (_fileSystemWatcher == null)
            {
                _fileSystemWatcher = new FileSystemWatcher();
                _fileSystemWatcher.IncludeSubdirectories = false;
            }
            // Stopped while Path and Filter change: Mono's watcher does not restart itself on a new path.
            _fileSystemWatcher.EnableRaisingEvents = false;
            _fileSystemWatcher.Path = currentDirectory.FullName;
            _fileSystemWatcher.Filter = currentFile;

            if (!fileInfo.Exists)
            {
                // Wait for existing directory path to show up
                _fileSystemWatcher.Created += new FileSystemEventHandler(TargetFileCreated);
                // Event raising enabled
                _fileSystemWatcher.EnableRaisingEvents = true;
            }
            else
            {
                // Null arguments are passed so the existing tail of the file is delivered before
                // watching for changes.
                TargetFileChanged(null, null);
                // Wait for monitored content to change
                StartMonitoring();
            }
        }

        public void Stop()
        {
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.Created -= TargetFileCreated;
                _fileSystemWatcher.Changed -= TargetFileChanged;
                _fileSystemWatcher.EnableRaisingEvents = false;
                _fileSystemWatcher.Dispose();
                _fileSystemWatcher = null;
            }

            // This drops every subscriber, including ones added by other callers. A restarted
            // instance must be subscribed again.
            MoreData = null;
        }

        /// <summary>
        /// Returns the whole file, without the MaxBytes cap and without checksum filtering.
        /// </summary>
        public string ReadFullFile()
        {
            using (StreamReader streamReader = new StreamReader(_fileName))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Requires the watcher created by Start. Each call adds another Changed handler.
        /// </summary>
        public void StartMonitoring()
        {
            _fileSystemWatcher.Changed += TargetFileChanged;
            _fileSystemWatcher.EnableRaisingEvents = true;
        }

        public void TargetFileCreated(object source, FileSystemEventArgs e)
        {
            // Unsubscribing first matters because Start subscribes Created again while the file is
            // still missing. Otherwise a handler would be added twice.
            _fileSystemWatcher.Created -= TargetFileCreated;

            Start();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        public void TargetFileChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                // Watcher events arrive on pool threads and can overlap. The lock keeps reads and
                // _previousSeekPosition updates in order.
                lock (this)
                {
                    // Open stream and buffer
                    StringBuilder sb = new StringBuilder();

                    // FileShare.ReadWrite lets the writer keep the log open while it is read.
                    using (FileStream fs = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] readBytes = new byte[MaxBytes];

                        // A file shorter than the last read, truncated or rotated, is read from its start
                        if (fs.Length < _previousSeekPosition)
                        {
                            _previousSeekPosition = 0;
                        }

                        // Restrict reading to the last MaxBytes
                        if (fs.Length - _previousSeekPosition > MaxBytes)
                        {
                            // When more than MaxBytes arrived since the last read, only the newest
                            // bytes are shown, and the first line then usually starts mid-line.
                            // For example, length 100000, previous 0 and MaxBytes 16384 give a
                            // start of 83616.
                            _previousSeekPosition = fs.Length - MaxBytes;
                        }

                        // We always need to this, to set fs.Position
                        _previousSeekPosition = fs.Seek(_previousSeekPosition, SeekOrigin.Begin);
                        
                        // Read all data from previous seek position
                        int bytesRead = fs.Read(readBytes, 0, MaxBytes);

                        // Close fs after read
                        fs.Close();

                        // Increase seek position with all bytes
                        _previousSeekPosition += bytesRead;

                        // Pass the buffer in a MemoryStream
                        using (MemoryStream ms = new MemoryStream(readBytes, 0, bytesRead))
                        {
                            // Catch invalid characters in string (line) from UTF8-Without BOM
                            using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
                            {
                                String line;

                                // Read line by line until no more data left.
                                while ((line = sr.ReadLine()) != null)
                                {
                                    // Filter chars
                                    line = StripOffCheckSum(line);

                                    // The last line gets no line break, so the text ends exactly
                                    // where the read ended.
                                    if (!sr.EndOfStream)
                                    {
                                        sb.AppendLine(line);
                                    }
                                    else
                                    {
                                        sb.Append(line);
                                    }
                                }
                            }
                        }
                    }

                    // Raise event with data
                    MoreData(this, sb.ToString());
                }
            }
            catch (Exception) // We don't care if something goes wrong inside the event handler.
            {
            }
        }

        /// <summary>
        /// Removes only whitespace, then '#', then at least 30 uppercase hex digits and an optional
        /// '#' at the very end of a line. Shorter runs and lowercase digits stay.
        /// </summary>
        private string StripOffCheckSum(string line)
        {
            return _filterChecksum.Replace(line, string.Empty);
        }
    }
}
