/*
 * Defines the states a video source reports and the contract for one: Init with its item and a
 * preview flag, Close, license validation, and events for state changes and detected plates.
 */
using System;
using VideoOS.LPR.Common.Config;

namespace VideoOS.LPR.Server.VideoSources
{
    /// <summary>
    /// Numbers are set explicitly: 0 is OK, 1 is the only warning, and 2 to 10 are errors, grouped
    /// by the comments below.
    /// </summary>
    internal enum VideoSourceState
    {
        OK = 0,

        WarningIntradaProcessWarning = 1,

        // Failure states
        ErrorCameraNotAvailable = 2,

        // License states
        ErrorVideoSourceLicenseInvalid = 3,
        ErrorVideoSourceLicenseExpired = 4,
        ErrorCountryModuleLicenseInvalid = 5,
        ErrorCountryModuleLicenseExpired = 6,

        // Setup failures
        ErrorFailedToStartIntradaProcess = 7,
        ErrorFailedToStartIntradaProcessNoCountry = 8,
        
        // Runtime failures
        ErrorIntradaProcessError = 9,
        ErrorVideoFeedLost = 10
    }

    internal interface IVideoSource
    {
        event EventHandler StateChanged;
        event LicensePlateEventArgs.LicensePlateDetectedHandler LicensePlateDetected;

        VideoSourceState State { get; }
        string Name { get; }
        string CameraName { get; }
        float FrameRate { get; }

        VideoSourceItem Item { get; }

        void Init(VideoSourceItem item, bool previewVideoSource);
        void Close();

        void ValidateLicense();
    }
}
