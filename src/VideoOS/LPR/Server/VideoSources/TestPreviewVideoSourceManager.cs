/*
 * Runs short-lived LPR engine sources for test previews, each known to callers only by a new Guid,
 * and holds their detected plates until a client polls for them. StartTestPreview creates and
 * registers a source, the detection handler appends plates to that source's info, and
 * GetTestPreviewDetectedLicensePlates drains them in arrival order, optionally waiting for some to
 * arrive. A one-second timer closes any source not polled for 30 seconds, so a client must keep
 * polling to keep its preview alive. Every method that reads or changes the list locks this
 * instance, and Init sets the return cap and starts the timer; without it, sources never expire.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Timers;
using VideoOS.LPR.Common.Config;
using VideoOS.LPR.Common.WCF.DataContracts;
using VideoOS.LPR.Server.VideoSources.Engine;

namespace VideoOS.LPR.Server.VideoSources
{
    /// <summary>
    /// This class keeps track of test preview LPR video sources.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Close method replaces the dispose pattern")]
    internal class TestPreviewVideoSourceManager
    {
        /// <summary>
        /// Upper bound on plates handed back per poll; the drain loop adds a plate before checking
        /// this, so a configured value of 0 or less still yields one plate per call.
        /// </summary>
        private int _licensePlateApiReturnCount;
        /// <summary>
        /// Created by Init, then disposed and set to null by Close; it raises Elapsed on a
        /// thread-pool thread, which is why its handler takes the same lock as the public methods.
        /// </summary>
        private System.Timers.Timer _previewInUseTimer;
        /// <summary>
        /// A source whose last poll is older than this is closed by the timer; for example a source
        /// last polled 31 seconds ago goes on the next tick, while one polled 29 seconds ago stays.
        /// </summary>
        private TimeSpan _testPreviewInUseTimeout = TimeSpan.FromSeconds(30);

        // The test preview video sources that are active.
        private List<TestPreviewVideoSourceInfo> _testPreviewVideoSourceInfos = new List<TestPreviewVideoSourceInfo>();

        /// <summary>
        /// Initialises the instance.
        /// </summary>
        internal void Init()
        {
            // read configured LPR api return count.
            if (!int.TryParse(ConfigurationManager.AppSettings["LicensePlateApiReturnCount"], out _licensePlateApiReturnCount))
            {
                // Used when the setting is missing or not an integer; int.TryParse leaves 0 on
                // failure, which this overwrites.
                _licensePlateApiReturnCount = 100;
            }

            // Create a timer that checks every second and checks that tes preview video sources are still in use.
            _previewInUseTimer = new System.Timers.Timer();
            // The sweep runs once a second, so an unpolled source can outlive the 30-second
            // timeout by up to about one more second.
            _previewInUseTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
            _previewInUseTimer.Enabled = true;
            _previewInUseTimer.Elapsed += _previewInUseTimer_Elapsed;
            _previewInUseTimer.Start();
        }

        // Starts a test preview video source.
        internal Guid StartTestPreview(VideoSourceItem videoSourceItem)
        {
            // Synchronise the collections.
            lock (this)
            {
                // Start a new LPR camera.
                IVideoSource videoSource = new EngineVideoSource();
                videoSource.Init(videoSourceItem, true);
                // A detection raised on another thread waits on this lock until the info is in the
                // list, so the handler's lookup by sender finds it.
                videoSource.LicensePlateDetected += videoSource_LicensePlateDetected;

                // The info stamps its poll time now, which gives the client 30 seconds to make its
                // first poll.
                TestPreviewVideoSourceInfo testPreviewVideoSourceInfo = new TestPreviewVideoSourceInfo(videoSource);
                _testPreviewVideoSourceInfos.Add(testPreviewVideoSourceInfo);

                LPRService.FileLogger.LogInfo("Test preview LPR camera: Starting: " + videoSourceItem.Name);

                // The Guid is the caller's only handle; stopping, status and polling all look the
                // source up by it.
                return testPreviewVideoSourceInfo.Id;
            }
        }

        // Stops a test preview video source.
        internal void StopTestPreview(Guid testPreviewId)
        {
            // Synchronise the collections.
            lock (this)
            {
                // Get the test preview video source to stop.
                foreach (TestPreviewVideoSourceInfo testPreviewVideoSourceInfo in _testPreviewVideoSourceInfos)
                {
                    if (testPreviewVideoSourceInfo.Id == testPreviewId)
                    {
                        LPRService.FileLogger.LogInfo("Test preview LPR camera: Stopping: " + testPreviewVideoSourceInfo.VideoSource.Name);

                        // Closing removes the entry from the list being enumerated, so the loop
                        // must break at once or the enumerator would throw; an unknown Guid
                        // matches nothing and the call does nothing.
                        CloseTestPreviewVideoSource(testPreviewVideoSourceInfo);

                        break;
                    }
                }
            }
        }

        // Gets the status of a test preview video source.
        internal VideoSourceStatus GetTestPreviewStatus(Guid testPreviewId)
        {
            // Synchronise the collections.
            lock (this)
            {
                // Stays null when no source has the given Guid, for example after the timer has
                // closed it.
                VideoSourceStatus videoSourceStatus = null;

                // Get the test preview video source status.
                foreach (TestPreviewVideoSourceInfo testPreviewVideoSourceInfo in _testPreviewVideoSourceInfos)
                {
                    if (testPreviewVideoSourceInfo.Id == testPreviewId)
                    {
                        videoSourceStatus = VideoSourceManager.BuildVideoSourceStatus(testPreviewVideoSourceInfo.VideoSource);
                        break;
                    }
                }

                return videoSourceStatus;
            }
        }

        // Gets the detected license plates from a test preview video source.
        internal List<DetectedLicensePlate> GetTestPreviewDetectedLicensePlates(Guid testPreviewId, TimeSpan callHangTime)
        {
            // A zero hang time means return after a single pass; otherwise the loop keeps polling
            // until this deadline, so a 5-second hang time with no plates makes about 50 passes
            // 100 ms apart and then returns an empty list.
            DateTime hangTime = callHangTime == TimeSpan.Zero ? DateTime.MinValue : DateTime.Now + callHangTime;

            // Each pass holds the lock only while checking and sleeps outside it, so the detection
            // handler and the timer can run between passes.
            while (true)
            {
                // Synchronise the collections.
                lock (this)
                {
                    List<DetectedLicensePlate> detectedLicensePlates = new List<DetectedLicensePlate>();

                    // Get the specified test preview video source.
                    TestPreviewVideoSourceInfo testPreviewVideoSourceInfo = null;

                    foreach (TestPreviewVideoSourceInfo testPreviewVideoSourceInfoTest in _testPreviewVideoSourceInfos)
                    {
                        if (testPreviewVideoSourceInfoTest.Id == testPreviewId)
                        {
                            testPreviewVideoSourceInfo = testPreviewVideoSourceInfoTest;
                            break;
                        }
                    }

                    // An unknown Guid ends the call at once with an empty list, and so does a
                    // source closed by StopTestPreview or the timer while this call is waiting.
                    if (testPreviewVideoSourceInfo == null)
                    {
                        hangTime = DateTime.MinValue; // Return.
                    }
                    else
                    {
                        // Stamped on every pass, so a client waiting inside this loop keeps its
                        // source from being swept even when no plates arrive.
                        testPreviewVideoSourceInfo.DetectedLicensePlatesPolled();

                        if (testPreviewVideoSourceInfo.DetectedLicensePlates.Count > 0)
                        {
                            while (testPreviewVideoSourceInfo.DetectedLicensePlates.Count > 0)
                            {
                                // Plates are taken oldest first; with a cap of 100 and 250 queued,
                                // this returns 100 and leaves 150 for the next poll.
                                detectedLicensePlates.Add(testPreviewVideoSourceInfo.DetectedLicensePlates[0]);
                                testPreviewVideoSourceInfo.DetectedLicensePlates.RemoveAt(0);
                                if (detectedLicensePlates.Count >= _licensePlateApiReturnCount)
                                    break;
                            }

                            // Any plates at all end the wait, so the caller gets them without
                            // sitting out the rest of the hang time.
                            hangTime = DateTime.MinValue; // Return.
                        }
                    }

                    // Return any detected license plates.
                    if (DateTime.Now > hangTime)
                    {
                        return detectedLicensePlates;
                    }
                }

                // Wait a while before continuing.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Closes the instance.
        /// </summary>
        internal void Close()
        {
            // Synchronise the collections.
            lock (this)
            {
                // Null when Init never ran or Close has already run, so a second Close skips the
                // timer teardown.
                if (_previewInUseTimer != null)
                {
                    _previewInUseTimer.Enabled = false;
                    _previewInUseTimer.Stop();
                    _previewInUseTimer.Elapsed -= _previewInUseTimer_Elapsed;
                    _previewInUseTimer.Dispose();
                    _previewInUseTimer = null;
                }

                // Stop all LPR cameras.
                LPRService.FileLogger.LogInfo("Test preview LPR camera: Closing all LPR cameras.");

                // Each close removes index 0 from the list, so this loop ends when the list is
                // empty; a foreach here would fail on the first removal.
                while (_testPreviewVideoSourceInfos.Count > 0)
                {
                    CloseTestPreviewVideoSource(_testPreviewVideoSourceInfos[0]);
                }
            }
        }

        // Checks that test preview video sources are still in use.
        private void _previewInUseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Synchronise the collections.
            lock (this)
            {
                // Entries to close are gathered first because closing removes them from the list
                // being enumerated.
                List<TestPreviewVideoSourceInfo> testPreviewVideoSourceInfosNotInUse = new List<TestPreviewVideoSourceInfo>();

                foreach (TestPreviewVideoSourceInfo testPreviewVideoSourceInfo in _testPreviewVideoSourceInfos)
                {
                    // True when the last poll is more than the 30-second timeout in the past.
                    if (DateTime.Now - _testPreviewInUseTimeout > testPreviewVideoSourceInfo.LastDetectedLicensePlatePollTime)
                    {
                        testPreviewVideoSourceInfosNotInUse.Add(testPreviewVideoSourceInfo);
                    }
                }

                foreach (TestPreviewVideoSourceInfo testPreviewVideoSourceInfo in testPreviewVideoSourceInfosNotInUse)
                {
                    LPRService.FileLogger.LogInfo("Test preview LPR camera: Stopping: " + testPreviewVideoSourceInfo.VideoSource.Name + ". The LPR camera was not polled for detected license plates.");

                    CloseTestPreviewVideoSource(testPreviewVideoSourceInfo);
                }
            }
        }

        // Saves license plates that are detected.
        private void videoSource_LicensePlateDetected(object sender, LicensePlateEventArgs e)
        {
            // Synchronise the collections.
            lock (this)
            {
                // The sender is matched by reference, so a detection from a source that has
                // already been closed finds no entry and is dropped.
                foreach (TestPreviewVideoSourceInfo testPreviewVideoSourceInfo in _testPreviewVideoSourceInfos)
                {
                    if (testPreviewVideoSourceInfo.VideoSource == sender)
                    {
                        // Convert to Common.DetectedLicensePlate.
                        DetectedLicensePlate detectedLicensePlate = new DetectedLicensePlate()
                        {
                            VideoSourceId = testPreviewVideoSourceInfo.VideoSource.Item.FQID,
                            Time = e.LicensePlateDetectionInfo.Time,
                            RegistrationNumber = e.LicensePlateDetectionInfo.RegistrationNumber,
                            Confidence = e.LicensePlateDetectionInfo.Confidence,
                            Country = e.LicensePlateDetectionInfo.Country,
                            Style = e.LicensePlateDetectionInfo.Style,
                            CharacterHeight = e.LicensePlateDetectionInfo.CharacterHeight,
                            BoundingBox = e.LicensePlateDetectionInfo.BoundingBox
                        };

                        // Nothing here bounds this list; it shrinks only when polled, or is
                        // discarded with its source when that source is closed.
                        testPreviewVideoSourceInfo.DetectedLicensePlates.Add(detectedLicensePlate);
                    }
                }
            }
        }

        // Closes a test preview video source.
        private void CloseTestPreviewVideoSource(TestPreviewVideoSourceInfo testPreviewVideoSource)
        {
            // Stop the LPR camera.
            testPreviewVideoSource.VideoSource.LicensePlateDetected -= videoSource_LicensePlateDetected;
            // Callers hold the lock on this instance; the handler is removed before Close, so
            // plates the engine reports while shutting down are not stored.
            _testPreviewVideoSourceInfos.Remove(testPreviewVideoSource);
            testPreviewVideoSource.VideoSource.Close();
        }
    }
}
