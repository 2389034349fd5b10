using System;
using System.Collections.Generic;
using VideoOS.LPR.Common.WCF.DataContracts;

namespace VideoOS.LPR.Server.VideoSources
{
    /// <summary>
    /// Information about a test preview video source.
    /// </summary>
    internal class TestPreviewVideoSourceInfo
    {
        /// <summary>
        /// Initialises a new instance of the TestPreviewVideoSourceInfo class.
        /// </summary>
        public TestPreviewVideoSourceInfo(IVideoSource videoSource)
        {
            // A new Guid for each instance, so a second preview of the same camera gets its own
            // Id.
            Id = Guid.NewGuid();
            VideoSource = videoSource;
            DetectedLicensePlates = new List<DetectedLicensePlate>();
            // Starts the poll clock now, giving a new preview the full timeout before its first
            // poll is needed.
            LastDetectedLicensePlatePollTime = DateTime.Now;
        }

        /// <summary>
        /// Marks the detected license plates as polled.
        /// </summary>
        public void DetectedLicensePlatesPolled()
        {
            // Only the timestamp changes; the plate list is drained by the caller.
            LastDetectedLicensePlatePollTime = DateTime.Now;
        }

        /// <summary>
        /// The test preview video source ID.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// The video source.
        /// </summary>
        public IVideoSource VideoSource { get; private set; }

        /// <summary>
        /// The detected license plates for the video source.
        /// </summary>
        public List<DetectedLicensePlate> DetectedLicensePlates { get; private set; }

        /// <summary>
        /// Gets the time when the detected license plates was last polled.
        /// </summary>
        public DateTime LastDetectedLicensePlatePollTime { get; private set; }
    }
}
