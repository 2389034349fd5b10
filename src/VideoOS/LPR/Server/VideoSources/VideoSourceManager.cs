/*
 * Keeps one running LPR engine source per video source item that the surveillance system
 * connection reports, and gathers the plates they detect into one queue that clients drain.
 * UpdateVideoSources reconciles the running sources with the configuration at start and whenever
 * the connection or configuration changes, stopping, restarting, starting and reordering sources
 * under the lock on _videoSources. Detections go into _detectedLicensePlates under its own lock,
 * trimmed to the cache size, and GetDetectedLicensePlates removes them oldest first, optionally
 * waiting. Close stops every source and writes any undrained plates to a cache file, which Init
 * reads back and deletes on the next start.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using VideoOS.LPR.Common.Config;
using VideoOS.LPR.Common.WCF.DataContracts;
using VideoOS.LPR.Server.LogService;
using VideoOS.LPR.Server.VideoSources.Engine;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace VideoOS.LPR.Server.VideoSources
{
    /// <summary>
    /// This class keeps track of configured LPR video sources.
    /// </summary>
    internal class VideoSourceManager
    {
        // The video sources
        private List<IVideoSource> _videoSources = new List<IVideoSource>();

        // The detected license plates.
        private List<DetectedLicensePlate> _detectedLicensePlates = new List<DetectedLicensePlate>();
        /// <summary>
        /// Most plates kept pending; once exceeded, the oldest are dropped as new ones arrive.
        /// </summary>
        private int _licensePlateCacheSize;
        /// <summary>
        /// Most plates returned per GetDetectedLicensePlates call; at least one is returned
        /// whenever any are pending, even if this is 0 or less, because the check follows the add.
        /// </summary>
        private int _licensePlateApiReturnCount;
        /// <summary>
        /// Set by Init; the same path is read and deleted at start and written at Close.
        /// </summary>
        private string _detectedLicensePlateCacheFile;

        /// <summary>
        /// Token from RegisterReceiver, kept so Close can unregister; null before Init and after
        /// Close.
        /// </summary>
        private object _licenseChangedReceiverRegistrationObject;

        /// <summary>
        /// Initialises the instance.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        internal void Init()
        {
            // read cached LPR data from disk and delete the file
            _detectedLicensePlateCacheFile = Path.Combine(Program.AppDataPath, "DetectedLicensePlateCache.txt");

            // read configured LPR camera cache size.
            if (!int.TryParse(ConfigurationManager.AppSettings["LicensePlateCacheSize"], out _licensePlateCacheSize))
            {
                // Fallback when the setting is missing or not an integer; a configured 0 or
                // negative value is kept and makes each new detection be trimmed away as soon as
                // it is added.
                _licensePlateCacheSize = 1000;
            }

            // read configured LPR api return count.
            if (!int.TryParse(ConfigurationManager.AppSettings["LicensePlateApiReturnCount"], out _licensePlateApiReturnCount))
            {
                _licensePlateApiReturnCount = 100; // Return at most 100 license plates by default.
            }

            // Plates saved by the previous Close are loaded before any source exists, so no
            // detection handler can run against the queue during the AddRange below.
            if (File.Exists(_detectedLicensePlateCacheFile))
            {
                FileStream fileStream = null;

                try
                {
                    LPRService.FileLogger.LogInfo("Reading detected license plates from file cache.");

                    XmlSerializer deserializer = new XmlSerializer(typeof(List<DetectedLicensePlate>));
                    fileStream = new FileStream(_detectedLicensePlateCacheFile, FileMode.Open, FileAccess.Read, FileShare.Read);

                    List<DetectedLicensePlate> detectedLicensePlates = (List<DetectedLicensePlate>)deserializer.Deserialize(fileStream);

                    LPRService.FileLogger.LogInfo(detectedLicensePlates.Count + " detected license plates read from file cache.");

                    // Loaded plates are not trimmed here; for example 1500 loaded with a cache
                    // size of 1000 stay queued until the first new detection, which brings the
                    // count to 1501 and drops the 501 oldest.
                    _detectedLicensePlates.AddRange(detectedLicensePlates);
                }
                catch (Exception)
                {
                    // Any open or parse failure is only logged; startup goes on with an empty
                    // queue, and the file is still deleted below, so its contents are lost.
                    LPRService.FileLogger.LogInfo("Reading detected license plates from file cache failed.");
                }
                finally
                {
                    // fileStream stays null if opening failed, so only a stream that was actually
                    // opened gets closed.
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                    }
                }

                try
                {
                    // Deleted whether or not the read worked, so when the delete succeeds a later
                    // start does not load these plates again.
                    File.Delete(_detectedLicensePlateCacheFile);
                }
                catch (Exception)
                {
                    LPRService.FileLogger.LogInfo("Failed to delete license plates file cache.");
                }
            }

            // Listen to some events from the SurveillanceSystemConnectionManager.
            LPRService.SurveillanceSystemConnectionManager.IsConnectedChanged += SurveillanceSystemConnectionManager_IsConnectedChanged;
            // All three connection events lead to UpdateVideoSources; Close removes these handlers
            // before it stops the sources.
            LPRService.SurveillanceSystemConnectionManager.PluginConfigurationChanged += SurveillanceSystemConnectionManager_PluginConfigurationChanged;
            LPRService.SurveillanceSystemConnectionManager.SystemConfigurationChanged += SurveillanceSystemConnectionManager_SystemConfigurationChanged;

            // Listen to license changed notifications from the surveillance system to be able to properly update the license validity for LPR camera instances.
            _licenseChangedReceiverRegistrationObject = EnvironmentManager.Instance.RegisterReceiver(LicenseChangedReceiver, new MessageIdFilter(MessageId.System.LicenseChangedIndication));

            // Starts sources now if already connected; if not, UpdateVideoSources returns at once
            // and the IsConnectedChanged handler does the work later.
            UpdateVideoSources();
        }

        // Gets the video source statuses.
        internal List<VideoSourceStatus> GetVideoSourceStatuses()
        {
            List<VideoSourceStatus> videoSourceStatuses = new List<VideoSourceStatus>();

            // Synchronise the collections.
            lock (_videoSources)
            {
                foreach (IVideoSource videoSource in _videoSources)
                {
                    // Statuses are built while the lock is held, so the list reflects one
                    // consistent set of sources even if an update runs on another thread.
                    VideoSourceStatus videoSourceStatus = BuildVideoSourceStatus(videoSource);
                    videoSourceStatuses.Add(videoSourceStatus);
                }
            }

            return videoSourceStatuses;
        }

        // Gets the detected license plates from video sources.
        internal List<DetectedLicensePlate> GetDetectedLicensePlates(TimeSpan callHangTime)
        {
            // Zero means a single pass; otherwise the loop polls every 100 ms until this deadline
            // passes or plates appear.
            DateTime hangTime = callHangTime == TimeSpan.Zero ? DateTime.MinValue : DateTime.Now + callHangTime;

            while (true)
            {
                List<DetectedLicensePlate> detectedLicensePlates = new List<DetectedLicensePlate>();

                // Synchronise the collections.
                lock (_detectedLicensePlates)
                {
                    if (_detectedLicensePlates.Count > 0)
                    {
                        while (_detectedLicensePlates.Count > 0)
                        {
                            // Oldest first; with the default cap of 100 and 250 pending, one call
                            // returns 100 and leaves 150 queued.
                            detectedLicensePlates.Add(_detectedLicensePlates[0]);
                            _detectedLicensePlates.RemoveAt(0);
                            if (detectedLicensePlates.Count >= _licensePlateApiReturnCount)
                                break;
                        }

                        // Returning as soon as anything is found keeps a waiting caller from
                        // sitting out the full hang time.
                        hangTime = DateTime.MinValue; // Return
                    }
                }

                // Return any detected license plates.
                if (DateTime.Now > hangTime)
                {
                    // Reached with an empty list when the deadline passes with nothing queued; the
                    // lock is released before the sleep, so detections can be added between
                    // passes.
                    return detectedLicensePlates;
                }

                // Wait a while before continuing.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Closes the instance.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        internal void Close()
        {
            // Unregistering first stops license notifications from reaching sources that are about
            // to be closed below.
            if (_licenseChangedReceiverRegistrationObject != null)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(_licenseChangedReceiverRegistrationObject);
                _licenseChangedReceiverRegistrationObject = null;
            }

            // The connection handlers are removed before sources are closed, so later
            // configuration events no longer start sources during or after shutdown.
            LPRService.SurveillanceSystemConnectionManager.IsConnectedChanged -= SurveillanceSystemConnectionManager_IsConnectedChanged;
            LPRService.SurveillanceSystemConnectionManager.PluginConfigurationChanged -= SurveillanceSystemConnectionManager_PluginConfigurationChanged;
            LPRService.SurveillanceSystemConnectionManager.SystemConfigurationChanged -= SurveillanceSystemConnectionManager_SystemConfigurationChanged;

            // Stop all LPR cameras.
            LPRService.FileLogger.LogInfo("LPR camera: Closing all LPR cameras.");

            // Synchronise the collections.
            lock (_videoSources)
            {
                // CloseVideoSource removes index 0 each time, so the loop runs until the list is
                // empty.
                while (_videoSources.Count > 0)
                {
                    CloseVideoSource(_videoSources[0]);
                }
            }

            // Synchronise the collections.
            lock (_detectedLicensePlates)
            {
                // Save remaining license plates to disk.
                if (_detectedLicensePlates.Count > 0)
                {
                    // Sources were closed above with their detection handlers removed, and only
                    // then is the remaining queue saved.
                    LPRService.FileLogger.LogInfo("Writing " + _detectedLicensePlates.Count + " detected license plates to file cache.");

                    TextWriter writer = null;

                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<DetectedLicensePlate>));
                        // false overwrites any existing file; the file holds XML of the same list
                        // type that Init deserializes.
                        writer = new StreamWriter(_detectedLicensePlateCacheFile, false, Encoding.UTF8);

                        serializer.Serialize(writer, _detectedLicensePlates);
                    }
                    catch (Exception)
                    {
                        // A failed write is only logged, and the Clear below still runs, so those
                        // plates are lost.
                        LPRService.FileLogger.LogInfo("Writing detected license plates to file cache failed.");
                    }
                    finally
                    {
                        if (writer != null)
                        {
                            writer.Close();
                            writer.Dispose();
                        }
                    }
                }

                // Cleared whether or not anything was written, leaving the instance empty after
                // Close.
                _detectedLicensePlates.Clear();
            }
        }

        // Message receiver for a license changed notification
        private Object LicenseChangedReceiver(Message message, FQID sender, FQID related)
        {
            // This runs on a messaging thread, so it takes the lock that guards _videoSources.
            lock (_videoSources)
            {
                foreach (IVideoSource videoSource in _videoSources)
                {
                    videoSource.ValidateLicense();
                }
            }
            return null;
        }

        // The connection manager is connected.
        private void SurveillanceSystemConnectionManager_IsConnectedChanged(object sender, EventArgs e)
        {
            // Connection, plugin configuration and system configuration changes all funnel into
            // the same full reconciliation.
            UpdateVideoSources();
        }

        // The connection manager has new plugin configuration.
        private void SurveillanceSystemConnectionManager_PluginConfigurationChanged(object sender, EventArgs e)
        {
            UpdateVideoSources();
        }

        // The connection manager has new system configuration.
        private void SurveillanceSystemConnectionManager_SystemConfigurationChanged(object sender, EventArgs e)
        {
            UpdateVideoSources();
        }

        // Saves license plates that are detected.
        private void videoSource_LicensePlateDetected(object sender, LicensePlateEventArgs e)
        {
            // The handler is attached only in CreateVideoSource, so the sender is always one of
            // this class's engine sources.
            IVideoSource videoSource = (IVideoSource)sender;

            LPRService.FileLogger.LogInfo("LPR camera: License plate detected: " + videoSource.Name + ", " + e.LicensePlateDetectionInfo.RegistrationNumber + ", " + e.LicensePlateDetectionInfo.Country + ", " + e.LicensePlateDetectionInfo.Confidence + ", " + e.LicensePlateDetectionInfo.Time);

            // Convert to Common.DetectedLicensePlate.
            DetectedLicensePlate detectedLicensePlate = new DetectedLicensePlate()
            {
                VideoSourceId = videoSource.Item.FQID,
                CameraId = videoSource.Item.CameraFQID,
                CameraName = videoSource.CameraName,
                Time = e.LicensePlateDetectionInfo.Time,
                RegistrationNumber = e.LicensePlateDetectionInfo.RegistrationNumber,
                Confidence = e.LicensePlateDetectionInfo.Confidence,
                Country = e.LicensePlateDetectionInfo.Country,
                Style = e.LicensePlateDetectionInfo.Style,
                CharacterHeight = e.LicensePlateDetectionInfo.CharacterHeight,
                BoundingBox = e.LicensePlateDetectionInfo.BoundingBox
            };

            // Synchronise the collections.
            int totalDetectedLicensePlates;

            // The plate is built outside the lock and, unlike the test preview copy, carries the
            // camera id and name; adding and trimming happen under one lock, so with 1000 pending
            // and the default cache size, the 1001st arrival drops the oldest.
            lock (_detectedLicensePlates)
            {
                _detectedLicensePlates.Add(detectedLicensePlate);

                while (_detectedLicensePlates.Count > _licensePlateCacheSize)
                {
                    // Remove oldest.
                    _detectedLicensePlates.RemoveAt(0);
                }

                // The count is captured inside the lock so the pending figure reported below
                // matches this update, while the status calls themselves run outside it.
                totalDetectedLicensePlates = _detectedLicensePlates.Count;
            }

            // The total counts every detection, including any trimmed away at once because the
            // queue was full.
            LPRService.StatusManager.IncrementTotalDetectedLicensePlates();
            LPRService.StatusManager.SetPendingDetectedLicensePlates(totalDetectedLicensePlates);
        }

        // A video source's state has changed.
        private void videoSource_StateChanged(object sender, EventArgs e)
        {
            IVideoSource videoSource = (IVideoSource)sender;

            string statusMessage = "LPR camera: State Changed: " + videoSource.Name + ", " + videoSource.State;
            LPRService.FileLogger.LogInfo(statusMessage);

            // Log a message to management servers log
            if (videoSource.State.ToString().StartsWith("Warning", StringComparison.Ordinal))
            {
                // States are classed by the prefix of their enum name, so ErrorVideoFeedLost logs
                // an error and WarningIntradaProcessWarning a warning; any name with neither
                // prefix, such as OK, logs OK.
                LPRService.LogServiceLogger.VideoSourceStateChangedToWarning(videoSource.Name);
            }
            else if (videoSource.State.ToString().StartsWith("Error", StringComparison.Ordinal))
            {
                LPRService.LogServiceLogger.VideoSourceStateChangedToError(videoSource.Name);
            }
            else
            {
                LPRService.LogServiceLogger.VideoSourceStateChangedToOK(videoSource.Name);
            }
        }

        // Checks which cameras are configured and starts new LPR cameras as well as stops LPR cameras.
        private void UpdateVideoSources()
        {
            // While disconnected nothing changes, so sources that are already running keep going
            // until a later event finds the connection up.
            if (!LPRService.SurveillanceSystemConnectionManager.IsConnected)
            {
                return;
            }

            // Get the currently configured video sources.
            List<VideoSourceItem> videoSourceItems = LPRService.SurveillanceSystemConnectionManager.GetVideoSourceItems();

            // Synchronise the collections.
            lock (_videoSources)
            {
                // Find the video sources that should be stopped and handle them separately.
                var videoSourcesToBeStopped = new List<IVideoSource>();

                // Sources whose FQID no longer appears in the configuration are gathered first,
                // because closing removes them from the list being enumerated.
                foreach (IVideoSource videoSource in _videoSources)
                {
                    bool shouldBeStopped = true;

                    foreach (VideoSourceItem videoSourceItem in videoSourceItems)
                    {
                        if (videoSourceItem.FQID.Equals(videoSource.Item.FQID))
                        {
                            shouldBeStopped = false;
                            break;
                        }
                    }
                    if (shouldBeStopped)
                    {
                        videoSourcesToBeStopped.Add(videoSource);
                    }
                }

                // Stop the LPR cameras that should be stopped
                foreach (IVideoSource videoSource in videoSourcesToBeStopped)
                {
                    LPRService.FileLogger.LogInfo("LPR camera: Stopping: " + videoSource.Name + ". The LPR camera has been removed from the configuration.");
                    CloseVideoSource(videoSource);
                }

                // Find all LPR cameras that has update
                var videoSourcesToBeUpdated = new List<Tuple<IVideoSource, VideoSourceItem>>();

                // Only sources with a matching FQID whose name or properties differ count as
                // updated; state is not compared.
                foreach (VideoSourceItem videoSourceItem in videoSourceItems)
                {
                    foreach (IVideoSource videoSource in _videoSources)
                    {
                        if (videoSourceItem.FQID.Equals(videoSource.Item.FQID) && !IsItemDataIdentical(videoSourceItem, videoSource.Item))
                        {
                            videoSourcesToBeUpdated.Add(new Tuple<IVideoSource, VideoSourceItem>(videoSource, videoSourceItem));
                        }
                    }
                }

                // Stop and start the LPR cameras that needs to be updated.
                foreach (Tuple<IVideoSource, VideoSourceItem> item in videoSourcesToBeUpdated)
                {
                    LPRService.FileLogger.LogInfo("LPR camera: Restarting: " + item.Item2.Name + ". The LPR camera configuration has been updated.");

                    // A restart closes the old source and creates a fresh one at the end of the
                    // list; the start loop below then sees its FQID and does not start it again.
                    CloseVideoSource(item.Item1);
                    CreateVideoSource(item.Item2);
                }

                // Find new cameras that should be started.
                foreach (VideoSourceItem videoSourceItem in videoSourceItems)
                {
                    // CreateVideoSource appends right away, so a repeated FQID later in the
                    // configuration finds the source just created and is not started twice.
                    bool shouldBeStarted = true;

                    foreach (IVideoSource videoSource in _videoSources)
                    {
                        if (videoSourceItem.FQID.Equals(videoSource.Item.FQID))
                        {
                            shouldBeStarted = false;
                            break;
                        }
                    }
                    if (shouldBeStarted)
                    {
                        LPRService.FileLogger.LogInfo("LPR camera: Starting: " + videoSourceItem.Name);
                        CreateVideoSource(videoSourceItem);
                    }
                }

                // Now order video sources as the configuration.
                for (int ix1 = 0; ix1 < videoSourceItems.Count; ix1++)
                {
                    // The reorder assumes one source per configured item, which the steps above
                    // give when FQIDs are distinct; for configuration [A,B,C] and sources [B,C,A],
                    // pass 0 finds A at index 2 and moves it to 0, giving [A,B,C], and the later
                    // passes find each item already in place.
                    int ix2;
                    for (ix2 = 0; ix2 < videoSourceItems.Count; ix2++)
                    {
                        if (_videoSources[ix2].Item.FQID.Equals(videoSourceItems[ix1].FQID))
                        {
                            break;
                        }
                    }

                    if (ix2 != ix1)
                    {
                        IVideoSource videoSource = _videoSources[ix2];
                        _videoSources.RemoveAt(ix2);

                        _videoSources.Insert(ix1, videoSource);
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether the contents of two items are identical independent of their states.
        /// </summary>
        /// <param name="itemA">One item.</param>
        /// <param name="itemB">Another item.</param>
        /// <returns>True if the contents of both items are identical (independent of their states), false otherwise.</returns>
        private static bool IsItemDataIdentical(Item itemA, Item itemB)
        {
            // Starts true and is cleared only inside the FQID check, so items with different FQIDs
            // come back as identical; the only caller tests FQID equality before calling.
            bool itemsAreIdentical = true;

            // We only check elements that has any actual data, i.e. not FQID or state.
            if (itemA.FQID.Equals(itemB.FQID))
            {
                // string.Equals compares ordinally, so a change in letter case alone counts as a
                // difference.
                if (!itemA.Name.Equals(itemB.Name))
                {
                    itemsAreIdentical = false;
                }
                else if (itemA.Properties.Count != itemB.Properties.Count)
                {
                    // Equal counts plus every key of itemA being in itemB with the same value
                    // means both hold the same pairs, since a key cannot repeat.
                    itemsAreIdentical = false;
                }
                else
                {
                    foreach (KeyValuePair<string, string> item in itemA.Properties)
                    {
                        if (!itemB.Properties.ContainsKey(item.Key))
                        {
                            itemsAreIdentical = false;
                            break;
                        }
                        if (!itemB.Properties[item.Key].Equals(item.Value))
                        {
                            itemsAreIdentical = false;
                            break;
                        }
                    }
                }
            }

            return itemsAreIdentical;
        }

        // Creates a new video source.
        private void CreateVideoSource(VideoSourceItem videoSourceItem)
        {
            // Start a new LPR camera.
            IVideoSource videoSource = new EngineVideoSource();
            videoSource.Init(videoSourceItem, false);
            videoSource.StateChanged += videoSource_StateChanged;
            videoSource.LicensePlateDetected += videoSource_LicensePlateDetected;

            // Callers hold the _videoSources lock; new sources go at the end, and
            // UpdateVideoSources reorders them afterwards.
            _videoSources.Add(videoSource);
        }

        // Stops and removes a video source.
        private void CloseVideoSource(IVideoSource videoSource)
        {
            // Stop the LPR camera.
            videoSource.StateChanged -= videoSource_StateChanged;
            videoSource.LicensePlateDetected -= videoSource_LicensePlateDetected;
            // Handlers are removed before Close, so events the engine raises while closing are
            // neither logged nor queued; removal is by reference.
            _videoSources.Remove(videoSource);
            videoSource.Close();
        }

        // Builds a video source status.
        public static VideoSourceStatus BuildVideoSourceStatus(IVideoSource videoSource)
        {
            // Static and reading only the source passed in, so TestPreviewVideoSourceManager uses
            // it for its preview sources too.
            VideoSourceStatus videoSourceStatus = new VideoSourceStatus();
            // The id is the ObjectId of the item's FQID, not the Guid that test preview sources
            // are known by.
            videoSourceStatus.Id = videoSource.Item.FQID.ObjectId;
            videoSourceStatus.Name = videoSource.Name;
            videoSourceStatus.FrameRate = videoSource.FrameRate;

            // Each listed state maps to the error of the same name; any other state becomes
            // UnknownError.
            switch (videoSource.State)
            {
                case VideoSourceState.OK:
                    videoSourceStatus.Errors = VideoSourceError.None;
                    break;
                case VideoSourceState.WarningIntradaProcessWarning:
                    videoSourceStatus.Errors = VideoSourceError.IntradaProcessWarning;
                    break;
                case VideoSourceState.ErrorCameraNotAvailable:
                    videoSourceStatus.Errors = VideoSourceError.CameraNotAvailable;
                    break;
                case VideoSourceState.ErrorVideoSourceLicenseInvalid:
                    videoSourceStatus.Errors = VideoSourceError.VideoSourceLicenseInvalid;
                    break;
                case VideoSourceState.ErrorVideoSourceLicenseExpired:
                    videoSourceStatus.Errors = VideoSourceError.VideoSourceLicenseExpired;
                    break;
                case VideoSourceState.ErrorCountryModuleLicenseInvalid:
                    videoSourceStatus.Errors = VideoSourceError.CountryModuleLicenseInvalid;
                    break;
                case VideoSourceState.ErrorCountryModuleLicenseExpired:
                    videoSourceStatus.Errors = VideoSourceError.CountryModuleLicenseExpired;
                    break;
                case VideoSourceState.ErrorFailedToStartIntradaProcess:
                    videoSourceStatus.Errors = VideoSourceError.FailedToStartIntradaProcess;
                    break;
                case VideoSourceState.ErrorFailedToStartIntradaProcessNoCountry:
                    videoSourceStatus.Errors = VideoSourceError.FailedToStartIntradaProcessNoCountry;
                    break;
                case VideoSourceState.ErrorIntradaProcessError:
                    videoSourceStatus.Errors = VideoSourceError.IntradaProcessError;
                    break;
                case VideoSourceState.ErrorVideoFeedLost:
                    videoSourceStatus.Errors = VideoSourceError.VideoFeedLost;
                    break;
                default:
                    videoSourceStatus.Errors = VideoSourceError.UnknownError;
                    break;
            }

            return videoSourceStatus;
        }
    }
}
