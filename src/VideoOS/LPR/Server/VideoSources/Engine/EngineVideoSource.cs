/*
 * Runs one licence plate recognition video source. Init resolves the camera, subscribes to
 * connection manager events and checks licences. ValidateLicense then starts or stops a background
 * worker, depending on licences and whether the camera is present. The worker launches an
 * EngineProcess and polls it every 100 ms: it raises LicensePlateDetected for detections with
 * positive confidence, maps the engine status into State, and restarts failed processes with
 * back-off delays. A one-minute timer repeats the licence check while any licence has a finite
 * end. _token is shared between the event handlers and the worker, and Close must be called to
 * undo Init.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using VideoOS.LPR.Common;
using VideoOS.LPR.Common.Config;
using VideoOS.LPR.Common.WCF.DataContracts;
using VideoOS.LPR.Server.VideoSources;
using VideoOS.LPR.Server.VideoSources.Engine;
using VideoOS.Platform;
using VideoOS.Platform.License;

namespace VideoOS.LPR.Server.VideoSources.Engine
{
    class EngineVideoSource : IVideoSource
    {
        #region Constants
        /// <summary>
        /// The per-camera licence is looked up under this id, and this source's ObjectId must
        /// appear among its items.
        /// </summary>
        private const string VideoSourceLicenseId = "XPLPR-VideoSourceLicense";
        /// <summary>
        /// The country module licence is looked up under this id, and every non-blank module
        /// configured on the item must appear among its items.
        /// </summary>
        private const string CountryModuleLicenseId = "XPLPR-CountryModuleLicense";
        #endregion

        #region Members
        /// <summary>
        /// Holds the engine country module names, possibly carrying numeric suffixes, whose base
        /// code is selected on the item. It is filled in Init and handed to the engine as a
        /// comma-joined list.
        /// </summary>
        HashSet<string> _allItemCountryModules = new HashSet<string>();
        VideoSourceState _state;
        VideoSourceItem _item;
        Item _cameraItem;
        /// <summary>
        /// Written by the TokenChanged handler and read by the worker thread, which compares it
        /// with its own copy to decide when to push a new token to the engine.
        /// </summary>
        string _token = string.Empty;
        bool _previewVideoSource;
        Thread _thread;
        /// <summary>
        /// Starts true and is cleared only by StartThread. It is volatile so the worker loop sees
        /// the write from StopThread.
        /// </summary>
        volatile bool _stopThread = true;
        /// <summary>
        /// Exists only while at least one licence has a finite end date; each tick re-runs
        /// ValidateLicense.
        /// </summary>
        DispatcherTimer _licenseExpireTimer;
        #endregion

        #region Events
        public event EventHandler StateChanged = (sender, e) =>
        {
        };

        public event LicensePlateEventArgs.LicensePlateDetectedHandler LicensePlateDetected =
            (sender, e) =>
            {
            };
        #endregion

        #region IVideoSource
        public VideoSourceState State
        {
            get => _state;
            set
            {
                // StateChanged is raised only on a real change, so the worker assigning the same
                // state every 100 ms does not flood subscribers. Handlers run on whichever thread
                // assigns the state, which is often the worker thread.
                if (_state != value)
                {
                    _state = value;
                    StateChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public string Name => _item.Name;

        public float FrameRate { get; private set; }

        public VideoSourceItem Item => _item;

        public string CameraName
        {
            get
            {
                if (_cameraItem != null)
                {
                    return _cameraItem.Name;
                }
                return "";
            }
        }

        /// <summary>
        /// Must run before anything else: it fixes the item, the country module set and the token,
        /// and it subscribes handlers that Close removes. If the camera lookup leaves State at an
        /// error, licences are not checked and the worker is not started here; the source then
        /// waits for SystemConfigurationChanged.
        /// </summary>
        public void Init(VideoSourceItem item, bool previewVideoSource)
        {
            _item = item;

            SetAllCountryModules(_item);
            _previewVideoSource = previewVideoSource;

            // This is only the starting value; later tokens arrive through the TokenChanged
            // handler.
            _token = LPRService.SurveillanceSystemConnectionManager.Token;
            // Find camera if available
            _cameraItem = LPRService.SurveillanceSystemConnectionManager.GetItem(item.CameraFQID);
            if (_cameraItem == null)
            {
                LPRService.FileLogger.LogInfo("IntradaLiveProcess: Camera item is not available in configuration: " + _item.Name);
                State = VideoSourceState.ErrorCameraNotAvailable;
            }

            LPRService.SurveillanceSystemConnectionManager.TokenChanged += SurveillanceSystemConnectionManager_TokenChanged;
            LPRService.SurveillanceSystemConnectionManager.SystemConfigurationChanged += SurveillanceSystemConnectionManager_SystemConfigurationChanged;
            LPRService.SurveillanceSystemConnectionManager.RecordingServerUriChanged += SurveillanceSystemConnectionManager_RecordingServerUriChanged;

            if (State == VideoSourceState.OK)
            {
                ValidateLicense();
            }
        }

        /// <summary>
        /// Called from Init, from configuration changes and on every timer tick. Preview sources
        /// skip all licence checks and need only a camera. The worker is started when licensed with
        /// a camera present, and stopped otherwise.
        /// </summary>
        public void ValidateLicense()
        {
            bool validLicense = true;

            if (!_previewVideoSource)
            {
                DateTime videoSourceLicenseExpireTime = ValidateVideoSourceLicense();
                DateTime countryModuleLicenseExpireTime = ValidateCountryModuleLicense();
                // The camera licence is checked first. For example, an expired camera trial
                // together with a missing country module gives ErrorVideoSourceLicenseExpired.
                if (videoSourceLicenseExpireTime < DateTime.Now)
                {
                    StopLicenseExpireTimer();
                    validLicense = false;
                    // MinValue is how the validators report that no matching licence was found, as
                    // opposed to a trial whose end has passed.
                    if (videoSourceLicenseExpireTime == DateTime.MinValue)
                    {
                        // The state is compared first so the message is logged once, not on every
                        // later revalidation.
                        if (State != VideoSourceState.ErrorVideoSourceLicenseInvalid)
                        {
                            LPRService.FileLogger.LogInfo("IntradaLiveProcess: LPR camera license is invalid: " + _item.Name);
                            State = VideoSourceState.ErrorVideoSourceLicenseInvalid;
                        }
                    }
                    else
                    {
                        if (State != VideoSourceState.ErrorVideoSourceLicenseExpired)
                        {
                            LPRService.FileLogger.LogInfo("IntradaLiveProcess: LPR camera license is expired: " + _item.Name);
                            State = VideoSourceState.ErrorVideoSourceLicenseExpired;
                        }
                    }
                }
                else if (countryModuleLicenseExpireTime < DateTime.Now)
                {
                    StopLicenseExpireTimer();
                    validLicense = false;
                    if (countryModuleLicenseExpireTime == DateTime.MinValue)
                    {
                        if (State != VideoSourceState.ErrorCountryModuleLicenseInvalid)
                        {
                            LPRService.FileLogger.LogInfo("IntradaLiveProcess: Country module license is invalid. Process name: " + _item.Name + ". Country modules: " + string.Join(",", _allItemCountryModules));
                            State = VideoSourceState.ErrorCountryModuleLicenseInvalid;
                        }
                    }
                    else
                    {
                        if (State != VideoSourceState.ErrorCountryModuleLicenseExpired)
                        {
                            LPRService.FileLogger.LogInfo("IntradaLiveProcess: Country module license is expired. Process name: " + _item.Name + ". Country modules: " + string.Join(",", _allItemCountryModules));
                            State = VideoSourceState.ErrorCountryModuleLicenseExpired;
                        }
                    }
                }
                else
                {
                    validLicense = true;
                    // Both values equal to MaxValue means both licences are permanent, so no
                    // recheck is needed. Any finite trial end keeps the one-minute timer running,
                    // so the expiry is noticed within about a minute.
                    if (videoSourceLicenseExpireTime != DateTime.MaxValue || countryModuleLicenseExpireTime != DateTime.MaxValue)
                    {
                        StartLicenseExpireTimer();
                    }
                    else
                    {
                        StopLicenseExpireTimer();
                    }
                }
            }

            // StartThread and StopThread do nothing when the worker is already in the requested
            // state, so this can run on every tick.
            if (validLicense && _cameraItem != null)
            {
                StartThread();
            }
            else
            {
                StopThread();
            }
        }

        /// <summary>
        /// Removes the subscriptions made in Init, then stops the timer and the worker. The worker
        /// closes its engine process as its loop exits.
        /// </summary>
        public void Close()
        {
            LPRService.SurveillanceSystemConnectionManager.TokenChanged -= SurveillanceSystemConnectionManager_TokenChanged;
            LPRService.SurveillanceSystemConnectionManager.SystemConfigurationChanged -= SurveillanceSystemConnectionManager_SystemConfigurationChanged;
            LPRService.SurveillanceSystemConnectionManager.RecordingServerUriChanged -= SurveillanceSystemConnectionManager_RecordingServerUriChanged;

            StopLicenseExpireTimer();
            StopThread();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Does nothing while a thread exists. The flag is cleared before Start so the new loop
        /// does not exit at once. The thread is a background thread, so it does not keep the
        /// process alive.
        /// </summary>
        void StartThread()
        {
            if (_thread == null)
            {
                _stopThread = false;
                _thread = new Thread(EngineProcessThread);
                _thread.Name = "IntradaLive video source thread - " + _item.Name;
                _thread.IsBackground = true;
                _thread.Start();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Taking the defensive approach here.")]
        void StopThread()
        {
            if (_thread != null)
            {
                _stopThread = true;
                try
                {
                    // The loop checks the flag after each 100 ms sleep, so stopping usually takes
                    // one poll plus the sleep. The wait is capped at ten seconds, and the
                    // reference is dropped afterwards whether or not the thread has ended.
                    _thread.Join(TimeSpan.FromSeconds(10));
                }
                catch (Exception)
                {
                }

                _thread = null;
            }
        }

        /// <summary>
        /// When the camera appears, State is reset to OK before ValidateLicense so licence errors
        /// are set afresh. When the camera disappears, the worker is stopped before _cameraItem is
        /// cleared, because the worker reads _cameraItem.FQID when it starts a process.
        /// </summary>
        void SurveillanceSystemConnectionManager_SystemConfigurationChanged(object sender, EventArgs e)
        {
            // If currently without camera, then see if camera item shows up in the configuration now
            Item cameraItem = LPRService.SurveillanceSystemConnectionManager.GetItem(_item.CameraFQID);
            if (_cameraItem == null && cameraItem != null)
            {
                _cameraItem = cameraItem;
                LPRService.FileLogger.LogInfo("IntradaLiveProcess: Staring process. Camera item now available in the configuration: " + _item.Name);
                State = VideoSourceState.OK;
                ValidateLicense();
            }
            // Otherwise if currently with camera, then see if camera item becomes unavailable in the configuration
            else if (_cameraItem != null && cameraItem == null)
            {
                StopThread();
                _cameraItem = null;
                LPRService.FileLogger.LogInfo("IntradaLiveProcess: Process stopped. Camera item is no longer available in configuration: " + _item.Name);
                State = VideoSourceState.ErrorCameraNotAvailable;
            }
            else // if the camera state stayed the same, then just verify the license validity
            {
                ValidateLicense();
            }
        }

        /// <summary>
        /// A blank token is ignored, so the worker keeps using the last non-blank one.
        /// </summary>
        void SurveillanceSystemConnectionManager_TokenChanged(object sender, EventArgs e)
        {
            // Save new token
            if (!String.IsNullOrWhiteSpace(LPRService.SurveillanceSystemConnectionManager.Token))
            {
                _token = LPRService.SurveillanceSystemConnectionManager.Token;
            }
        }

        /// <summary>
        /// Restarts only a running worker whose camera sits on the server with the given id; the
        /// restarted loop asks the connection manager for the new URI.
        /// </summary>
        void SurveillanceSystemConnectionManager_RecordingServerUriChanged(object sender, Guid id, Uri uri)
        {
            // If this video source's recording server uri has changed, then restart the thread
            if (_thread != null && _cameraItem.FQID.ServerId.Id == id)
            {
                LPRService.FileLogger.LogInfo(String.Format(CultureInfo.InvariantCulture, "IntradaLiveProcess: Restarting process because recording server uri changed: {0}", _item.Name));
                StopThread();
                StartThread();
            }
        }

        /// <summary>
        /// Returns MinValue when there is no licence information or no item whose Id matches this
        /// source's ObjectId, ignoring case. A trial item gives its trial end and a permanent item
        /// gives MaxValue. The first loop only writes debug logs.
        /// </summary>
        DateTime ValidateVideoSourceLicense()
        {
            LicenseInformation licInfo = EnvironmentManager.Instance.LicenseManager.ReservedLicenseManager.GetLicenseInformation(Constants.LPRPluginDefId, VideoSourceLicenseId);
            LPRService.FileLogger.LogDebug("--- LPRCameraLicense ---");
            LPRService.FileLogger.LogDebug("  LPR Camera ID: " + _item.FQID.ObjectId.ToString());
            if (licInfo == null)
            {
                LPRService.FileLogger.LogDebug("  GetLicenseInformation() returned null");
            }
            else
            {
                LPRService.FileLogger.LogDebug("  GetLicenseInformation() returned the following LicenseItems");
                foreach (LicenseItem item in licInfo.ItemIdentifications)
                {
                    LPRService.FileLogger.LogDebug("    Id: " + item.Id + ", Name: " + item.Name + ", ItemTrial: " + item.ItemTrial + ", ItemTrialEnd: " + item.ItemTrialEnd);
                }
            }
            LPRService.FileLogger.LogDebug("--------------------------");

            if (licInfo != null)
            {
                foreach (LicenseItem item in licInfo.ItemIdentifications)
                {
                    if (String.Compare(item.Id, _item.FQID.ObjectId.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return item.ItemTrial ? item.ItemTrialEnd : DateTime.MaxValue;
                    }
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns the earliest trial end among the item's non-blank country modules, or MaxValue
        /// if all of them are permanent. It returns MinValue if licence information is missing or
        /// any module has no item with an equal Id, compared with == and so case-sensitive. For
        /// example, trials ending in 10 days and in 3 days give the 3-day date.
        /// </summary>
        DateTime ValidateCountryModuleLicense()
        {
            DateTime licenseExpireTime = DateTime.MinValue;
            LicenseInformation licInfo = EnvironmentManager.Instance.LicenseManager.ReservedLicenseManager.GetLicenseInformation(Constants.LPRPluginDefId, CountryModuleLicenseId);

            LPRService.FileLogger.LogDebug("--- CountryModuleLicense ---");
            LPRService.FileLogger.LogDebug("  Country modules defined on LPR camera:");
            foreach (string countryModule in _item.CountryModules)
            {
                if (!String.IsNullOrWhiteSpace(countryModule))
                    LPRService.FileLogger.LogDebug("    " + countryModule);
            }
            if (licInfo == null)
                LPRService.FileLogger.LogDebug("  GetLicenseInformation() returned null");
            else
            {
                LPRService.FileLogger.LogDebug("  GetLicenseInformation() returned the following LicenseItems");
                foreach (LicenseItem item in licInfo.ItemIdentifications)
                {
                    LPRService.FileLogger.LogDebug("    Id: " + item.Id + ", Name: " + item.Name + ", ItemTrial: " + item.ItemTrial + ", ItemTrialEnd: " + item.ItemTrialEnd);
                }
            }
            LPRService.FileLogger.LogDebug("----------------------------");

            if (licInfo != null)
            {
                // The value starts at MaxValue so each trial end can only lower it. With licence
                // information present and no modules configured, the result stays MaxValue, which
                // counts as valid.
                licenseExpireTime = DateTime.MaxValue;
                foreach (string countryModule in _item.CountryModules)
                {
                    if (!String.IsNullOrWhiteSpace(countryModule))
                    {
                        bool itemFound = false;
                        foreach (LicenseItem item in licInfo.ItemIdentifications)
                        {
                            if (item.Id == countryModule)
                            {
                                itemFound = true;
                                if (item.ItemTrial && licenseExpireTime > item.ItemTrialEnd)
                                {
                                    licenseExpireTime = item.ItemTrialEnd;
                                }
                                break;
                            }
                        }
                        if (!itemFound)
                        {
                            // A single unlicensed module makes the whole source's country module
                            // licence invalid.
                            return DateTime.MinValue;
                        }
                    }
                }
            }
            return licenseExpireTime;
        }

        /// <summary>
        /// Creates the timer only once, so repeated calls from ValidateLicense keep the existing
        /// timer and its schedule.
        /// </summary>
        void StartLicenseExpireTimer()
        {
            if (_licenseExpireTimer == null)
            {
                _licenseExpireTimer = new DispatcherTimer();
                _licenseExpireTimer.Tick += _licenseExpireTimer_Tick;
                _licenseExpireTimer.Interval = TimeSpan.FromMinutes(1);
                _licenseExpireTimer.Start();
            }
        }

        /// <summary>
        /// Tick is unhooked and the reference dropped, so a later StartLicenseExpireTimer builds a
        /// new timer.
        /// </summary>
        void StopLicenseExpireTimer()
        {
            if (_licenseExpireTimer != null)
            {
                _licenseExpireTimer.Stop();
                _licenseExpireTimer.Tick -= _licenseExpireTimer_Tick;
                _licenseExpireTimer = null;
            }
        }

        void _licenseExpireTimer_Tick(object sender, EventArgs e)
        {
            ValidateLicense();
        }

        /// <summary>
        /// The worker loop runs until _stopThread is set and sleeps 100 ms per pass. With no
        /// process, it starts one once retryStartProcessTime has passed. With a process, it pushes
        /// token changes, raises detections and maps the status into State.
        /// </summary>
        void EngineProcessThread(object state)
        {
            EngineProcess engineProcess = null;
            string oldToken = string.Empty;
            // MinValue lets the first pass start a process at once; MaxValue, set later, means no
            // further attempts.
            DateTime retryStartProcessTime = DateTime.MinValue;
            while (!_stopThread)
            {
                if (engineProcess == null && DateTime.Now > retryStartProcessTime)
                {
                    // Save current token variable
                    oldToken = _token;
                    // Attempt to start new Intrada background process for this video source.
                    engineProcess = new EngineProcess();

                    // First try to get the recording server uri from the surveillance system manager.
                    // The recording server uri could have changed since the URI was retrieved from the configuration.
                    Uri recorderUri = LPRService.SurveillanceSystemConnectionManager.RecordingServerUri(_cameraItem.FQID.ServerId.Id);
                    // If not found get the uri from the configuration
                    if (recorderUri == null)
                    {
                        recorderUri = _cameraItem.FQID.ServerId.Uri;
                    }

                    // For example, the set {AB1, CD2} becomes "AB1,CD2"; set order is not
                    // guaranteed.
                    string allItemCountryModulesString = string.Join(",", _allItemCountryModules);
                    VideoSourceState res = engineProcess.Init(_item.FQID.ObjectId, Name, allItemCountryModulesString, recorderUri, _cameraItem.FQID.ObjectId, oldToken);
                    // Configuration and Start follow only a successful Init. State becomes OK
                    // here, before the first status poll.
                    if (res == VideoSourceState.OK)
                    {
                        LPRService.FileLogger.LogInfo("IntradaLiveProcess: Process started: " + Name + ".  Using country modules: " + allItemCountryModulesString);
                        State = res;

                        // Atempt to start feed
                        try
                        {
                            engineProcess.SetConfiguration(_item, _allItemCountryModules.ToArray());
                            engineProcess.Start();
                        }
                        catch (System.IO.IOException)
                        {
                            // An engine that exits at once has no input to write to; the status
                            // check below finds it and starts it again.
                        }
                    }
                    else
                    {
                        // The failed process is closed and the next attempt waits 30 seconds,
                        // while the loop keeps polling every 100 ms.
                        LPRService.FileLogger.LogInfo("IntradaLiveProcess: Failed to start process: " + Name);

                        engineProcess.Close();
                        engineProcess = null;
                        retryStartProcessTime = DateTime.Now.AddSeconds(30);
                        State = res;
                    }
                }

                if (engineProcess != null)
                {
                    // Send new token to process if it has changed
                    if (oldToken != _token)
                    {
                        oldToken = _token;
                        engineProcess.SetToken(oldToken);
                    }

                    // Get current status of connection to process
                    EngineProcessStatus processStatus = engineProcess.GetIntradaProcessStatus();
                    FrameRate = processStatus.FrameRate;
                    if (processStatus.HasReturnRecognitionData)
                    {
                        // Get return recognition data
                        List<LicensePlateDetectionInfo> returnRecognitionInfo = engineProcess.GetAndClearReturnRecognitionData();
                        foreach (LicensePlateDetectionInfo licInfo in returnRecognitionInfo)
                        {
                            // If message has confidence then fire LicensePlateDetected event
                            if (licInfo.Confidence > 0)
                            {
                                LicensePlateDetected?.Invoke(this, new LicensePlateEventArgs(licInfo));
                            }
                        }
                    }

                    // Map engine status to video source state
                    VideoSourceState vsState = VideoSourceState.OK;
                    // A process that has exited or stopped answering is closed here and restarted
                    // on a later pass once retryStartProcessTime is reached.
                    if (!processStatus.IsProcessRunning || !processStatus.IsProcessAlive)
                    {
                        // If process has terminated or is not alive
                        if (!processStatus.IsProcessRunning)
                        {
                            LPRService.FileLogger.LogInfo("IntradaLiveProcess: Process has been terminated: " + Name);
                        }
                        if (!processStatus.IsProcessAlive)
                        {
                            LPRService.FileLogger.LogInfo("IntradaLiveProcess: Process did not respond to ALIVE message: " + Name);
                        }
                        // Figure out if process terminated because of recorder failure
                        List<string> errors = engineProcess.GetErrors();
                        // If library init failed then do not retry
                        if (errors.Contains(ProcessOutputMessageConstants.GROUP_ERROR_LIBRARY_INIT))
                        {
                            // MaxValue stops the start branch from ever running again; the thread
                            // idles until StopThread.
                            retryStartProcessTime = DateTime.MaxValue;
                        }
                        // If unable to connect then try back in 30 seconds
                        else if (errors.Contains(ProcessOutputMessageConstants.GROUP_ERROR_CONNECTION) ||
                                 errors.Contains(ProcessOutputMessageConstants.GROUP_ERROR_AUTHORIZATION))
                        {
                            retryStartProcessTime = DateTime.Now.AddSeconds(30);
                        }
                        else
                        {
                            // Any other failure retries on the next pass, about 100 ms later.
                            retryStartProcessTime = DateTime.Now;
                        }
                        // Clearing the reference lets the start branch run again once
                        // retryStartProcessTime passes.
                        engineProcess.Close();
                        engineProcess = null;
                        vsState = VideoSourceState.ErrorIntradaProcessError;
                    }
                    else if (processStatus.HasProcessErrors)
                    {
                        // If there are errors reported from the process then set video source state to error.
                        vsState = VideoSourceState.ErrorIntradaProcessError;
                    }
                    else if (processStatus.HasProcessWarnings)
                    {
                        // If there are warnings reported from the process that indicate that it is not functional then set video source state to warning.
                        List<string> warnings = engineProcess.GetWarnings();
                        // Feed loss gets its own error state; any other warning maps to the
                        // generic warning state.
                        if (warnings.Contains(ProcessOutputMessageConstants.GROUP_WARNING_VIDEO_FEED_LOST))
                        {
                            vsState = VideoSourceState.ErrorVideoFeedLost;
                        }
                        else
                        {
                            vsState = VideoSourceState.WarningIntradaProcessWarning;
                        }
                    }
                    // Assigned on every pass; the setter raises StateChanged only when the mapped
                    // state differs.
                    State = vsState;
                }
                Thread.Sleep(100);
            }

            // Reached after StopThread sets the flag, so the engine process is closed on the
            // worker thread itself.
            if (engineProcess != null)
            {
                LPRService.FileLogger.LogInfo("IntradaLiveProcess: Process stopped: " + Name);
                engineProcess.Close();
            }
        }

        /// <summary>
        /// Strips a trailing run of digits from each engine module name and keeps the full name
        /// when the remainder is selected on the item; for example, "ABC12" is kept when "ABC" is
        /// selected. Names without trailing digits are compared whole. The set is never cleared, so
        /// a second call would add to the first result.
        /// </summary>
        void SetAllCountryModules(VideoSourceItem item)
        {
            List<string> countryModules = EngineInfo.GetCountryModules();
            HashSet<string> itemCountries = new HashSet<string>(item.CountryModules);
            foreach (string countryModule in countryModules)
            {
                Match m = Regex.Match(countryModule, @"(\d+)$");
                string countryIso3 = countryModule;
                if (m != null && m.Groups.Count == 2)
                {
                    countryIso3 = countryModule.Substring(0, countryModule.Length - m.Groups[1].ToString().Length);
                }
                if (!string.IsNullOrEmpty(countryIso3) && itemCountries.Contains(countryIso3))
                {
                    _allItemCountryModules.Add(countryModule.TrimEnd());
                }
            }
        }
        #endregion
    }
}
