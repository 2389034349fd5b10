using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Timers;

namespace VideoOS.LPR.Server.VideoSources.Engine
{
    #region ProcessOutputMessageConstants Class
    [GeneratedCode("", "")]
    class ProcessOutputMessageConstants
    {
        internal const string TYPE_LOG = "LOG";
        internal const string TYPE_TRACE = "TRACE";
        internal const string TYPE_ALIVE = "ALIVE";
        internal const string TYPE_RECOGNITION = "RECOGNITION";
        internal const string TYPE_ANALYTICS = "ANALYTICS";

        internal const string GROUP_INFO_STARTED = "INFO_STARTED";
        internal const string GROUP_INFO_STOPPED = "INFO_STOPPED";

        internal const string GROUP_RESOLVED_VIDEO_QUEUE_FULL = "RESOLVED_VIDEO_QUEUE_FULL";
        internal const string GROUP_RESOLVED_VIDEO_FEED_LOST = "RESOLVED_VIDEO_FEED_LOST";
        internal const string GROUP_RESOLVED_RESOLUTION_CHANGED = "RESOLVED_RESOLUTION_CHANGED";

        internal const string GROUP_WARNING_VIDEO_QUEUE_FULL = "WARNING_VIDEO_QUEUE_FULL";
        internal const string GROUP_WARNING_VIDEO_FEED_LOST = "WARNING_VIDEO_FEED_LOST";
        internal const string GROUP_WARNING_RESOLUTION_CHANGED = "WARNING_RESOLUTION_CHANGED";

        internal const string GROUP_ERROR_CONNECTION = "ERROR_CONNECTION";
        internal const string GROUP_ERROR_AUTHORIZATION = "ERROR_AUTHORIZATION";
        internal const string GROUP_ERROR_LIBRARY_INIT = "ERROR_LIBRARY_INIT";
        internal const string GROUP_ERROR_LIBRARY_FINALIZE = "ERROR_LIBRARY_FINALIZE";
        internal const string GROUP_ERROR_ANALYSIS = "ERROR_ANALYSIS";
        internal const string GROUP_ERROR_VIDEO_SOURCE = "ERROR_VIDEO_SOURCE";
        internal const string GROUP_ERROR_PARENT_TIMEOUT = "ERROR_PARENT_TIMEOUT";
        internal const string GROUP_ERROR_INTERNAL = "ERROR_INTERNAL";

        internal const string GROUP_RESOLVED_PREAMBLE = "RESOLVED_";
        internal const string GROUP_WARNING_PREAMBLE = "WARNING_";
        internal const string GROUP_ERROR_PREAMBLE = "ERROR_";
    }
    #endregion

    class ProcessOutputMessage
    {
        internal ProcessOutputMessage(string message)
        {
            RawMessage = message;
            string[] msgparts = message.Split('\t');
            DateTime time;
            if (!DateTime.TryParse(msgparts[0], CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                throw new ArgumentException("Invalid time format.", "message");
            Time = time;
            Type = msgparts.Length > 1 ? msgparts[1] : string.Empty;
            Message = msgparts.Length > 2 ? msgparts[2] : string.Empty;
            if (msgparts.Length > 3)
            {
                Args = new string[msgparts.Length - 3];
                Array.Copy(msgparts, 3, Args, 0, Args.Length);
            }
        }

        public string RawMessage { get; private set; }

        public DateTime Time { get; private set; }
        
        public string Type { get; private set; }

        public string Message { get; private set; }
        
        public string[] Args { get; private set; }

        internal bool IsResolvedMessage =>
            Message.StartsWith(ProcessOutputMessageConstants.GROUP_RESOLVED_PREAMBLE, StringComparison.Ordinal);

        internal bool IsWarningMessage =>
            Message.StartsWith(ProcessOutputMessageConstants.GROUP_WARNING_PREAMBLE, StringComparison.Ordinal);

        internal bool IsErrorMessage =>
            Message.StartsWith(ProcessOutputMessageConstants.GROUP_ERROR_PREAMBLE, StringComparison.Ordinal);

        internal string GetCorrespondingWarningMessage()
        {
            if (IsResolvedMessage)
                return ProcessOutputMessageConstants.GROUP_WARNING_PREAMBLE +
                       Message.Substring(ProcessOutputMessageConstants.GROUP_RESOLVED_PREAMBLE.Length);
            return string.Empty;
        }
    }
}
