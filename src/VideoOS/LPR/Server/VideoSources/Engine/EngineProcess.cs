/*
 * Runs the external engine as a child process and talks to it over redirected standard input and
 * output. Init starts the engine with countries, server URI, camera id and token as arguments,
 * begins asynchronous line reading and starts a 5-second ALIVE poll timer. SetConfiguration,
 * Start, SetToken and the timer send tab-separated commands through the input. Output lines are
 * parsed into frame rate, liveness, a deduplicated plate queue, warnings and errors, which the
 * status and getter methods read. All of this state sits behind one lock shared by the output
 * handler, the timer thread and every public method. Close asks the engine to quit, kills it after
 * 3 seconds, then disposes the process and the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using VideoOS.LPR.Common.Config;

namespace VideoOS.LPR.Server.VideoSources.Engine
{
    /// <summary>
    /// Process class that wraps processes in OS.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Close method replaces the dispose pattern")]
    internal class EngineProcess
    {
        #region Private properties

        /// <summary>
        /// Last frame rate the engine reported in an ALIVE reply. It stays 0 until the first
        /// numeric reply and keeps its old value when a reply's message is not a number.
        /// </summary>
        private float _frameRate;

        /// <summary>
        /// The id names the settings file passed in SetConfiguration, and the name is appended to
        /// warning and error log lines so they can be told apart per source.
        /// </summary>
        private Guid _id = Guid.Empty;
        private string _name = string.Empty;

        /// <summary>
        /// Created in Init with a 5-second interval. Its Elapsed event is raised on a thread-pool
        /// thread, which is why the handler takes the lock.
        /// </summary>
        private Timer _processAlivePollTimer;
        private Process _engineProcess;
        /// <summary>
        /// Time of the first ALIVE poll still waiting for a reply. MinValue means none is
        /// outstanding. Later polls do not move it, so the 10-second liveness window counts from
        /// the first unanswered poll.
        /// </summary>
        private DateTime _lastUnrespondedProcessAlivePoll = DateTime.MinValue;

        private List<string> _processOutputMessages = new List<string>();
        /// <summary>
        /// Plates waiting to be collected by GetAndClearReturnRecognitionData. A registration
        /// number seen again within 5 seconds is not added again.
        /// </summary>
        private List<LicensePlateDetectionInfo> _licensePlates = new List<LicensePlateDetectionInfo>();
        /// <summary>
        /// Each warning or error text is stored at most once. Warnings are removed by matching
        /// resolved messages and cleared by Close; errors are never removed in this class.
        /// </summary>
        private List<string> _currentProcessWarnings = new List<string>();
        private List<string> _currentProcessErrors = new List<string>();
        /// <summary>
        /// Registration number mapped to the time it was last seen. Entries 5 seconds or more older
        /// than an incoming recognition are pruned.
        /// </summary>
        private Dictionary<string, DateTime> _lastSeenPlates = new Dictionary<string, DateTime>();

        /// <summary>
        /// Held by the output handler, the timer handler and every public method, so parsed output
        /// never interleaves with queries or commands. The shutdown output handler does not take
        /// it.
        /// </summary>
        private object _lock = new object();

        #endregion

        #region Init, close, config, token

        /// <summary>
        /// Returns OK only when the process started and both output reading and the timer are
        /// running. Empty countries fail before any process is created. Any exception during start
        /// is logged and leaves the process null, so the error state is returned.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        public VideoSourceState Init(Guid id, string name, string countries, Uri serverUri, Guid cameraId, string token)
        {
            if (string.IsNullOrEmpty(countries))
            {
                LPRService.FileLogger.LogInfo("EngineProcess: Process failed to start: no country modules defined");
                return VideoSourceState.ErrorFailedToStartIntradaProcessNoCountry;
            }

            lock (_lock)
            {
                _id = id;
                _name = name;

                _engineProcess = new Process();
                _engineProcess.StartInfo.UseShellExecute = false;
                _engineProcess.StartInfo.CreateNoWindow = true;
                _engineProcess.StartInfo.FileName = "VideoOS.LPR.Engine.exe";
                // The four arguments are separated by single spaces, in the order countries,
                // server URI, camera id, token.
                _engineProcess.StartInfo.Arguments = String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", countries, serverUri, cameraId, token);
                _engineProcess.StartInfo.RedirectStandardOutput = true;
                _engineProcess.StartInfo.RedirectStandardInput = true;
                _engineProcess.StartInfo.StandardOutputEncoding = Encoding.UTF8;

                _engineProcess.StartInfo.WorkingDirectory = Environment.CurrentDirectory;

                try
                {
                    _engineProcess.Start();
                    // The handler is attached after Start but before BeginOutputReadLine, so no
                    // asynchronous output line is delivered before it is subscribed.
                    _engineProcess.OutputDataReceived += engineProcess_OutputDataReceived;
                    _engineProcess.BeginOutputReadLine();

                    // MinValue means no ALIVE poll is outstanding, which the status reports as
                    // alive.
                    _lastUnrespondedProcessAlivePoll = DateTime.MinValue;

                    // Start poll for process alive
                    _processAlivePollTimer = new Timer(TimeSpan.FromSeconds(5).TotalMilliseconds);
                    // Enabled and Start both switch the timer on; the first tick comes 5 seconds
                    // after this point.
                    _processAlivePollTimer.Elapsed += _processAlivePollTimer_Elapsed;
                    _processAlivePollTimer.Enabled = true;
                    _processAlivePollTimer.Start();
                }
                catch (Exception e)
                {
                    LPRService.FileLogger.LogInfo("EngineProcess: Process failed to start: " + e.Message);
                    // Nulling the process makes Close and SetToken skip it.
                    _engineProcess = null;
                    return VideoSourceState.ErrorFailedToStartIntradaProcess;
                }

                return VideoSourceState.OK;
            }
        }

        /// <summary>
        /// Can be called after a failed Init or more than once: the null checks then skip the
        /// process and the timer.
        /// </summary>
        public void Close()
        {
            // Set new listener to log only all output
            lock (_lock)
            {
                if (_engineProcess != null)
                {
                    // The handler is swapped under the lock. During the exit wait below, this lock
                    // is held, and the shutdown handler does not need it, so late output is still
                    // logged instead of blocking. It is also no longer parsed into plates or
                    // warnings.
                    _engineProcess.OutputDataReceived -= engineProcess_OutputDataReceived;
                    _engineProcess.OutputDataReceived += engineProcess_OutputDataReceivedShutdown;
                }
            }

            // Since we don't start out detatched the process isn't exited properly using Close.
            lock (_lock)
            {
                if (_engineProcess != null)
                {
                    // The engine is asked to exit through its input; it is killed only if it has
                    // not exited within 3 seconds. An engine that has exited has no input to write to.
                    if (!_engineProcess.HasExited)
                    {
                        _engineProcess.StandardInput.WriteLine("QUIT");
                    }

                    // Waits up to 3000 ms while still holding the lock, so status queries,
                    // commands and timer ticks block until the engine exits or the wait times out.
                    var hasExited = _engineProcess.WaitForExit(3000);
                    _engineProcess.OutputDataReceived -= engineProcess_OutputDataReceivedShutdown;

                    if (!hasExited)
                    {
                        try
                        {
                            // Kill can throw Win32Exception when the process cannot be terminated.
                            // That is only logged, and disposal still goes ahead.
                            _engineProcess.Kill();
                        }
                        catch (Win32Exception e)
                        {
                            LPRService.FileLogger.LogInfo("EngineProcess: Process failed to stop: " + e.Message);
                        }
                    }
                    _engineProcess.Dispose();
                    _engineProcess = null;
                }

                if (_processAlivePollTimer != null)
                {
                    // Properly dispose of possibly running timer
                    _processAlivePollTimer.Enabled = false;
                    _processAlivePollTimer.Stop();
                    _processAlivePollTimer.Elapsed -= _processAlivePollTimer_Elapsed;
                    _processAlivePollTimer.Dispose();
                    _processAlivePollTimer = null;
                }

                // Errors and seen-plate history are not cleared here, only output, plates and
                // warnings.
                _processOutputMessages.Clear();
                _licensePlates.Clear();
                _currentProcessWarnings.Clear();
                _lastUnrespondedProcessAlivePoll = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Sends the token as TOKEN, a tab, then the token text. It does nothing when there is no
        /// process.
        /// </summary>
        public void SetToken(string token)
        {
            lock (_lock)
            {
                if (_engineProcess != null)
                {
                    try
                    {
                        _engineProcess.StandardInput.WriteLine("TOKEN\t" + token);
                    }
                    catch (IOException)
                    {
                        // An engine that has exited has no input to write to; the status check
                        // that follows finds it and starts it again.
                    }
                }
            }
        }

        /// <summary>
        /// Writes the configuration as a fixed sequence of commands and needs a process started by
        /// Init, because the writes below do not check for null. A failure while preparing the
        /// settings directory is only logged; every earlier command has already been sent.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Directory.CreateDirectory throws too many exceptions to catch them all")]
        public void SetConfiguration(IVideoSourceConfig config, string[] countryModules)
        {
            lock (_lock)
            {
                var area = config.RecognitionSettings.Area;
                var mask = config.RecognitionSettings.Mask;
                var maskSize = config.RecognitionSettings.MaskSize;
                // A non-empty rectangle wins over the mask; the mask is sent only when it has at
                // least one bit per pixel, e.g. a 64x48 mask needs 384 bytes.
                if (area != RectangleF.Empty)
                {
                    // Written as Y, X, Width, Height, in that order.
                    var areaStr = String.Format(NumberFormatInfo.InvariantInfo, "{0:0.###} {1:0.###} {2:0.###} {3:0.###}", area.Y, area.X, area.Width, area.Height);
                    _engineProcess.StandardInput.WriteLine("SIMPLE_AREA\t" + areaStr);
                }
                else if (mask.Length > 0 && mask.Length * 8 >= maskSize.Width * maskSize.Height)
                {
                    _engineProcess.StandardInput.WriteLine(String.Format(CultureInfo.InvariantCulture, "COMPLEX_AREA\t{0} {1} {2}", maskSize.Width, maskSize.Height, Convert.ToBase64String(mask)));
                }
                // Heights are written with at most three decimals and invariant culture, e.g. 12.5
                // gives "12.5" and 0.12345 gives "0.123".
                _engineProcess.StandardInput.WriteLine(String.Format(CultureInfo.InvariantCulture, "CHARACTER_HEIGHT\t{0:0.###} {1:0.###}", config.RecognitionSettings.MinHeight, config.RecognitionSettings.MaxHeight));

                // The "0" format rounds the angle to a whole number, e.g. 2.6 gives "3". Flipped
                // and inverted are written as 1 or 0.
                _engineProcess.StandardInput.WriteLine(String.Format(CultureInfo.InvariantCulture, "IMAGE_PROPERTIES\t{0:0} {1} {2}", config.RecognitionSettings.Angle, config.RecognitionSettings.Flipped ? 1 : 0, config.RecognitionSettings.Inverted ? 1 : 0));

                // Modules are joined with commas and no spaces, e.g. {"a","b"} gives "a,b". An
                // empty array sends nothing after the tab.
                _engineProcess.StandardInput.WriteLine("COUNTRY_MODULES\t" + String.Join(",", countryModules));
                // Written in the order time limit, min confidence, max plates, reject confidence,
                // interlaced flag, with the flag as 1 or 0.
                _engineProcess.StandardInput.WriteLine(String.Format(CultureInfo.InvariantCulture, "STOPPING_CRITERION\t{0} {1:0.###} {2} {3:0.###} {4}", config.StoppingCriterion.TimeLimit, config.StoppingCriterion.MinConfidence, config.StoppingCriterion.MaxPlates, config.StoppingCriterion.RejectConfidence, config.StoppingCriterion.Interlaced ? 1 : 0));
                _engineProcess.StandardInput.WriteLine(String.Format(CultureInfo.InvariantCulture, "FRAME_RATE\t{0:0.###}", config.StoppingCriterion.FrameRate));

                float processingThreadsPerCore;
                int threadWaitingQueueSize, videoFeedTimeout, framerateSamples, deleteOldestFrame;

                // Each missing or unparsable app setting falls back to the default on the next
                // line.
                if (!Single.TryParse(System.Configuration.ConfigurationManager.AppSettings["ProcessingThreadsPerCore"], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out processingThreadsPerCore))
                    processingThreadsPerCore = 1;

                // These integer settings are parsed with the current culture, unlike the thread
                // factor above, which uses invariant format.
                if (!Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["VideoQueueSize"], out threadWaitingQueueSize))
                    threadWaitingQueueSize = 10;

                if (!Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["VideoFeedTimeout"], out videoFeedTimeout))
                    videoFeedTimeout = 5000;

                if (!Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["FramerateSamples"], out framerateSamples))
                    framerateSamples = 10;

                if (!Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["DeleteOldestFrame"], out deleteOldestFrame))
                    deleteOldestFrame = 5000;

                // Thread count is cores times the per-core factor truncated, e.g. 4 cores at 1.5
                // gives 6.
                _engineProcess.StandardInput.WriteLine(String.Format(CultureInfo.InvariantCulture, "SETTINGS_APP_CONFIG\t{0} {1} {2} {3} {4}", (int)(Environment.ProcessorCount * processingThreadsPerCore), threadWaitingQueueSize, videoFeedTimeout, framerateSamples, deleteOldestFrame));

                try
                {
                    // The directory is created when it is missing. The settings file is named
                    // after the id, so each video source gets its own "<id>.xml" in that
                    // directory.
                    string settingsPath = Program.AppDataPath;
                    if (!Directory.Exists(settingsPath))
                    {
                        Directory.CreateDirectory(Program.AppDataPath);
                    }

                    settingsPath = Path.Combine(settingsPath, _id.ToString() + ".xml");
                        
                    _engineProcess.StandardInput.WriteLine("SETTINGS_PATH\t" + settingsPath);
                }
                catch (Exception e)
                {
                    LPRService.FileLogger.LogInfo("EngineProcess: Failed to set settings path: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Writes START under the lock. Like SetConfiguration, it needs a process started by Init.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                _engineProcess.StandardInput.WriteLine("START");
            }
        }

        #endregion


        #region Status and data retrival

        /// <summary>
        /// Builds a snapshot under the lock. Running means a process exists and has not exited.
        /// Alive holds with no outstanding poll, or until 10 seconds after the first unanswered
        /// one, e.g. poll at t unanswered: alive at t+9s, not alive at t+10s.
        /// </summary>
        public EngineProcessStatus GetIntradaProcessStatus()
        {
            EngineProcessStatus status;
            lock (_lock)
            {
                status = new EngineProcessStatus
                    {
                        IsProcessRunning = _engineProcess != null && !_engineProcess.HasExited,
                        IsProcessAlive = _lastUnrespondedProcessAlivePoll == DateTime.MinValue || _lastUnrespondedProcessAlivePoll.AddSeconds(10) > DateTime.Now,
                        HasProcessWarnings = _currentProcessWarnings.Count > 0,
                        HasProcessErrors = _currentProcessErrors.Count > 0,
                        HasReturnRecognitionData = _licensePlates.Count > 0,
                        FrameRate = _frameRate
                    };
            }
            return status;
        }

        /// <summary>
        /// Returns a copy, so callers can iterate without holding the lock while the output handler
        /// changes the list.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Seems relevant when we have a GetErrors, and might be needed someday.")]
        public List<string> GetWarnings()
        {
            List<string> warnings;
            lock (_lock)
            {
                warnings = new List<string>(_currentProcessWarnings);
            }
            return warnings;
        }

        /// <summary>
        /// Returns a copy. Because Close does not clear errors, errors signalled before a Close are
        /// still returned afterwards.
        /// </summary>
        public List<string> GetErrors()
        {
            List<string> errors;
            lock (_lock)
            {
                errors = new List<string>(_currentProcessErrors);
            }
            return errors;
        }

        /// <summary>
        /// Returns a copy of the queued plates and empties the queue, so each plate is handed out
        /// once.
        /// </summary>
        public List<LicensePlateDetectionInfo> GetAndClearReturnRecognitionData()
        {
            List<LicensePlateDetectionInfo> licensePlates;
            lock (_lock)
            {
                licensePlates = new List<LicensePlateDetectionInfo>(_licensePlates);
                _licensePlates.Clear();
            }
            return licensePlates;
        }
        #endregion


        #region Process alive

        /// <summary>
        /// Runs on a timer thread; the timestamp marks the first unanswered poll and is cleared
        /// again when the engine answers ALIVE. A tick that waited for Close finds no process.
        /// </summary>
        private void _processAlivePollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The lock keeps this write from overlapping with Close disposing the process.
            lock (_lock)
            {
                if (_engineProcess != null)
                {
                    _engineProcess.StandardInput.WriteLine("ALIVE");
                    // Only the first unanswered poll sets the timestamp, so liveness is measured
                    // from when the engine first stopped answering.
                    if (_lastUnrespondedProcessAlivePoll == DateTime.MinValue)
                    {
                        _lastUnrespondedProcessAlivePoll = DateTime.Now;
                    }
                }
            }
        }

        #endregion


        #region Process output consumers

        /// <summary>
        /// Used only while Close is waiting for exit. It parses each line to decide whether to log
        /// it, drops unparsable lines, and leaves all stored state untouched.
        /// </summary>
        private void engineProcess_OutputDataReceivedShutdown(object sender, DataReceivedEventArgs e)
        {
            ProcessOutputMessage processOutputMessage = null;

            var line = e.Data;
            if (!string.IsNullOrWhiteSpace(line))
            {
                try
                {
                    processOutputMessage = new ProcessOutputMessage(line);
                }
                catch (ArgumentException)
                {
                }
            }

            // Only log if not recognition
            if (processOutputMessage != null && processOutputMessage.Type != ProcessOutputMessageConstants.TYPE_RECOGNITION)
            {
                LPRService.FileLogger.LogDebug("LPR Engine: " + processOutputMessage.RawMessage);
            }
        }

        /// <summary>
        /// Raised on a reader thread for every output line. It updates liveness, frame rate, the
        /// plate queue, warnings and errors under the lock.
        /// </summary>
        private void engineProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (_lock)
            {
                ProcessOutputMessage processOutputMessage = null;

                var line = e.Data;
                // The reader passes null when the output stream ends. Null and whitespace-only
                // lines are skipped.
                if (!string.IsNullOrWhiteSpace(line))
                {
                    try
                    {
                        // A line the message constructor rejects with ArgumentException is dropped
                        // without logging.
                        processOutputMessage = new ProcessOutputMessage(line);
                    }
                    catch (ArgumentException)
                    {
                    }
                }

                if (processOutputMessage != null)
                {
                    // Only log if not recognition
                    if (processOutputMessage.Type != ProcessOutputMessageConstants.TYPE_RECOGNITION)
                    {
                        LPRService.FileLogger.LogDebug("LPR Engine: " + processOutputMessage.RawMessage);
                    }

                    switch (processOutputMessage.Type)
                    {
                        case ProcessOutputMessageConstants.TYPE_TRACE:
                            // Do nothing
                            break;

                        case ProcessOutputMessageConstants.TYPE_ALIVE:
                            // An ALIVE reply clears the outstanding poll; its message, if numeric,
                            // is the current frame rate.
                            _lastUnrespondedProcessAlivePoll = DateTime.MinValue;
                            float frameRate;
                            if (Single.TryParse(processOutputMessage.Message, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out frameRate))
                            {
                                _frameRate = frameRate;
                            }
                            break;

                        case ProcessOutputMessageConstants.TYPE_RECOGNITION:
                            // Remove last seen plates older than 5 seconds
                            // Do this for each recognition so the last plate will matter if it is the last message for a while
                            var plate = new LicensePlateDetectionInfo(processOutputMessage.Time, processOutputMessage.Message);
                            // Pruning is relative to the new plate's time, not the clock, e.g. a
                            // plate at t=0 is removed when any recognition at t=5s or later
                            // arrives.
                            var platesToRemove = _lastSeenPlates.Where(p => plate.Time.Subtract(p.Value) >= TimeSpan.FromSeconds(5)).ToArray();
                            foreach (var p in platesToRemove)
                                _lastSeenPlates.Remove(p.Key);
                            
                            // A registration number seen within the last 5 seconds is not queued,
                            // but its timestamp is still refreshed, so a plate seen every 3
                            // seconds is queued only once.
                            if (!_lastSeenPlates.ContainsKey(plate.RegistrationNumber))
                                _licensePlates.Add(plate);
                            _lastSeenPlates[plate.RegistrationNumber] = plate.Time;

                            break;

                        case ProcessOutputMessageConstants.TYPE_LOG:
                            // Resolved is checked first, so a line flagged as resolved is never
                            // also stored as a new warning or error.
                            if (processOutputMessage.IsResolvedMessage)
                            {
                                // A resolved message removes its matching warning; duplicate
                                // warnings and errors are stored and logged only once.
                                var warningResolved = processOutputMessage.GetCorrespondingWarningMessage();
                                if (_currentProcessWarnings.Contains(warningResolved))
                                {
                                    _currentProcessWarnings.Remove(warningResolved);
                                    LPRService.FileLogger.LogInfo("LPR Engine: Warning resolved: " + warningResolved + ", " + _name);
                                }
                            }
                            else if (processOutputMessage.IsWarningMessage)
                            {
                                if (!_currentProcessWarnings.Contains(processOutputMessage.Message))
                                {
                                    _currentProcessWarnings.Add(processOutputMessage.Message);
                                    LPRService.FileLogger.LogInfo("LPR Engine: Warning signalled: " + processOutputMessage.Message + ", " + _name);
                                }
                            }
                            else if (processOutputMessage.IsErrorMessage)
                            {
                                // The error text is both the stored value and the duplicate key,
                                // so a repeated text is neither stored nor logged a second time.
                                if (!_currentProcessErrors.Contains(processOutputMessage.Message))
                                {
                                    _currentProcessErrors.Add(processOutputMessage.Message);
                                    LPRService.FileLogger.LogInfo("LPR Engine: Error signalled: " + processOutputMessage.Message + ", " + _name);
                                }
                            }
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
