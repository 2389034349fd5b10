/*
 * Turns a GetStatus answer into an error flag, a warning flag and a text, all set once in the
 * constructor. AccessDenied, ConnectionError and ServiceNotRunning count as errors, and
 * PollingError counts as a warning. LPR cameras are tallied into failing and warning counts.
 * StatusText lists the error lines first and the warning lines after, one per line, or shows the
 * OK text when there are none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using VideoOS.LPR.Common.WCF.DataContracts;

namespace VideoOS.LPR.Common.UI.LPRServiceStatus
{
    /// <summary>
    /// Judges a GetStatus answer: whether it shows an error or a warning, and a text that says why. A
    /// missing answer (null) is an error: the service does not answer.
    /// </summary>
    public class LPRServiceStatusHelper
    {
        /// <summary>
        /// ServiceStatusUserControl also reads its column headers from here. GetString returns null
        /// for a key the resources lack.
        /// </summary>
        internal static readonly ResourceManager Strings = new ResourceManager("VideoOS.LPR.Common.UI.LPRServiceStatus.Resources.Strings", typeof(LPRServiceStatusHelper).Assembly);

        public LPRServiceStatusHelper(GetStatusResp status, CultureInfo culture)
        {
            var errors = new List<string>();
            var warnings = new List<string>();
            // A null answer gives only the no-answer error, with no camera counts and no warning.
            if (status == null)
            {
                errors.Add(Strings.GetString("StatusNoAnswer", culture));
            }
            else
            {
                if ((status.Errors & ServiceErrors.AccessDenied) != 0)
                    errors.Add(Strings.GetString("StatusAccessDenied", culture));
                if ((status.Errors & ServiceErrors.ConnectionError) != 0)
                    errors.Add(Strings.GetString("StatusConnectionError", culture));
                if ((status.Errors & ServiceErrors.ServiceNotRunning) != 0)
                    errors.Add(Strings.GetString("StatusServiceNotRunning", culture));
                if ((status.Errors & ServiceErrors.PollingError) != 0)
                    warnings.Add(Strings.GetString("StatusPollingError", culture));

                // A null camera array counts as no cameras.
                VideoSourceStatus[] videoSources = status.VideoSourceStatuses ?? new VideoSourceStatus[0];
                // A camera fails for any state other than None and IntradaProcessWarning. So None,
                // IntradaProcessWarning and VideoFeedLost give one failing camera and one warning.
                int failing = videoSources.Count(v => v.Errors != VideoSourceError.None && v.Errors != VideoSourceError.IntradaProcessWarning);
                int warning = videoSources.Count(v => v.Errors == VideoSourceError.IntradaProcessWarning);
                if (failing > 0)
                    errors.Add(string.Format(culture, Strings.GetString("StatusVideoSourceErrors", culture), failing));
                if (warning > 0)
                    warnings.Add(string.Format(culture, Strings.GetString("StatusVideoSourceWarnings", culture), warning));
            }

            Error = errors.Count > 0;
            Warning = warnings.Count > 0;
            // Errors are listed before warnings. Warning can be true alongside Error, and both add
            // lines.
            StatusText = Error || Warning ? string.Join(Environment.NewLine, errors.Concat(warnings)) : Strings.GetString("StatusOK", culture);
        }

        public bool Error { get; private set; }

        public bool Warning { get; private set; }

        public string StatusText { get; private set; }
    }
}
