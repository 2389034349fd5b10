/*
 * Carries a single detected plate's LicensePlateDetectionInfo to LicensePlateDetected subscribers;
 * the nested delegate is that event's handler type.
 */
using System;
using VideoOS.LPR.Server.VideoSources.Engine;

namespace VideoOS.LPR.Server.VideoSources
{
    internal class LicensePlateEventArgs : EventArgs
    {
        internal delegate void LicensePlateDetectedHandler(object sender, LicensePlateEventArgs e);

        internal LicensePlateEventArgs(LicensePlateDetectionInfo licensePlateDetectionInfo)
        {
            LicensePlateDetectionInfo = licensePlateDetectionInfo;
        }

        internal LicensePlateDetectionInfo LicensePlateDetectionInfo { get; set; }
    }
}
