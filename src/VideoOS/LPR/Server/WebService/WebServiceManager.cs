/*
 * Hosts the LPR server command web service in-process over WCF, with this one object as the
 * service instance, and answers its calls by passing them to the LPRService managers. Init tries
 * to open the host once and, if that fails, starts a ten-second timer whose ticks retry until the
 * host opens. Close stops that timer and closes the host; it shares a lock on this object with the
 * timer tick. Each service method first checks the caller's management server id against the
 * connected one, and GetDetectedLicensePlates records each accepted poll time, which GetStatus
 * compares with a one-minute limit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Timers;
using System.Diagnostics.CodeAnalysis;
using VideoOS.LPR.Common;
using VideoOS.LPR.Common.Config;
using VideoOS.LPR.Common.WCF;
using VideoOS.LPR.Common.WCF.DataContracts;
using VideoOS.LPR.Common.WCF.Server;
using VideoOS.LPR.Server.VideoSources.Engine;
using VideoOS.Platform;

namespace VideoOS.LPR.Server.WebService
{
    /// <summary>
    /// InstanceContextMode.Single is what lets StartWebService hand this object to the ServiceHost
    /// constructor as its singleton instance, since WCF rejects a singleton instance under any
    /// other mode. Close takes the place of Dispose for releasing the timer and the host.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification="Close method replaces the dispose pattern")]
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.Single)]
    internal class WebServiceManager : IServerCommand
    {
        /// <summary>
        /// GetStatus adds PollingError once more than this has passed since the last accepted
        /// GetDetectedLicensePlates call, or since the host opened.
        /// </summary>
        private static readonly TimeSpan DetectedLicensePlatesPollErrorInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Starts at MinValue, so a GetStatus call before the host first opens sees a huge gap and
        /// reports PollingError. StartWebService resets it to Now on success.
        /// </summary>
        private DateTime _lastDetectedLicensePlatesPollTime = DateTime.MinValue;
        /// <summary>
        /// Exists only while a retry is pending. StopWebServiceDelayStartTimer sets it back to
        /// null, and the tick handler reads null as the signal to do nothing.
        /// </summary>
        private Timer _webServiceDelayStartTimer;
        /// <summary>
        /// Non-null only after Open has succeeded. The failure path and Close set it back to null,
        /// and IsRunning reads exactly that.
        /// </summary>
        private ServiceHost _serviceHost;

        public bool IsRunning
        {
            get { return _serviceHost != null; }
        }

        /// <summary>
        /// Judges success by _serviceHost rather than by the returned string, because that string
        /// is empty both on success and when a host already exists. Unlike the tick handler and
        /// Close, it takes no lock.
        /// </summary>
        internal void Init()
        {
            LPRService.FileLogger.LogInfo("Starting LPR web service.");
            string errorString = StartWebService();
            if (_serviceHost != null)
            {
                LPRService.FileLogger.LogInfo("LPR web service successfully started.");
            }
            else
            {
                LPRService.FileLogger.LogInfo("Failed to start LPR web service. Reason: " + errorString);
                LPRService.FileLogger.LogInfo("Attempting to start the LPR web service later.");

                _webServiceDelayStartTimer = new Timer();
                // 10 * 1000 ms gives 10 seconds between attempts. System.Timers.Timer repeats by
                // default (AutoReset is true), so ticks keep coming until
                // StopWebServiceDelayStartTimer runs.
                _webServiceDelayStartTimer.Interval = 10 * 1000;
                _webServiceDelayStartTimer.Enabled = true;
                _webServiceDelayStartTimer.Elapsed += _webServiceDelayStartTimer_Elapsed;
                _webServiceDelayStartTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The lock on this serializes it with Close and with any
        /// other tick, so two ticks cannot both build a host while _serviceHost is null.
        /// </summary>
        void _webServiceDelayStartTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (this)
            {
                // A tick that waited for Close finds the timer stopped and starts nothing.
                if (_webServiceDelayStartTimer == null)
                {
                    return;
                }
                // Attempt to start the web service.
                StartWebService();
                // If OK, we can stop the timer.
                if (_serviceHost != null)
                {
                    LPRService.FileLogger.LogInfo("LPR web service successfully started.");
                    // Stopping from inside the tick works because the lock is held. Ticks already
                    // queued then find the field null and return.
                    StopWebServiceDelayStartTimer();
                }
            }
        }

        /// <summary>
        /// Stops the retry timer before closing the host, so no tick can reopen the host after
        /// Close returns. A second call does nothing, because both fields are already null.
        /// </summary>
        internal void Close()
        {
            lock (this)
            {
                StopWebServiceDelayStartTimer();

                if (_serviceHost != null)
                {
                    _serviceHost.Close();
                    _serviceHost = null;
                }
            }
        }


        /// <summary>
        /// Builds, configures and opens a host only when none exists. It returns the exception
        /// message on failure, and an empty string otherwise. All behaviors are added before Open,
        /// because WCF reads the service description when the host opens.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here. Errors are returned.")]
        string StartWebService()
        {
            if (_serviceHost == null)
            {
                try
                {
                    var serviceUri = new Uri(String.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/LPR/ServerCommand", Environment.MachineName, WebServiceSettings.ServerWebServicePort));
                    _serviceHost = new ServiceHost(this, serviceUri);
                    var binding = WebServiceSettings.CreateServerHttpBinding();
                    var endpoint = _serviceHost.AddServiceEndpoint(typeof(IServerCommand), binding, serviceUri);
                    // The endpoint address is replaced with the same URI so it can carry the SPN
                    // identity LPRServerCommand, which clients can check the service against.
                    endpoint.Address = new EndpointAddress(serviceUri, System.ServiceModel.EndpointIdentity.CreateSpnIdentity("LPRServerCommand"));

                    var smb = new System.ServiceModel.Description.ServiceMetadataBehavior();
                    // HttpGetEnabled publishes the service metadata through HTTP GET on the base
                    // address.
                    smb.HttpGetEnabled = true;
                    _serviceHost.Description.Behaviors.Add(smb);

                    var throttling = new System.ServiceModel.Description.ServiceThrottlingBehavior();
                    // With ConcurrentConnections = 10, at most 10 calls and 10 sessions run at
                    // once, and up to 20 instance contexts may exist.
                    throttling.MaxConcurrentCalls = WebServiceSettings.ConcurrentConnections;
                    throttling.MaxConcurrentSessions = WebServiceSettings.ConcurrentConnections;
                    throttling.MaxConcurrentInstances = WebServiceSettings.ConcurrentConnections * 2;
                    _serviceHost.Description.Behaviors.Add(throttling);

                    // Runs after the endpoint is added, so the endpoint is in the collection
                    // passed in.
                    WebServiceSettings.SetMaxItemsInObjectGraph(_serviceHost.Description.Endpoints);

                    _serviceHost.Open();

                    // Opening counts as a fresh poll, so GetStatus does not report PollingError
                    // until a full minute passes without GetDetectedLicensePlates.
                    _lastDetectedLicensePlatesPollTime = DateTime.Now;
                }
                catch (Exception e)
                {
                    // Close may throw here, including when the ServiceHost constructor itself
                    // failed and _serviceHost is still null. That exception is ignored so that the
                    // original message is the one returned.
                    try
                    {
                        _serviceHost.Close();
                    }
                    catch (Exception)
                    {
                    }
                    // Resetting to null keeps IsRunning false and lets the next timer tick start
                    // again from scratch.
                    _serviceHost = null;
                    return e.Message;
                }
            }

            // Callers cannot tell success from an already-running host by this value, which is why
            // they test _serviceHost instead.
            return String.Empty;
        }


        /// <summary>
        /// Both callers hold the lock on this when they call it. The null check makes repeat calls
        /// do nothing, and the final null is what pending ticks test.
        /// </summary>
        private void StopWebServiceDelayStartTimer()
        {
            if (_webServiceDelayStartTimer != null)
            {
                _webServiceDelayStartTimer.Enabled = false;
                _webServiceDelayStartTimer.Stop();
                _webServiceDelayStartTimer.Elapsed -= _webServiceDelayStartTimer_Elapsed;
                _webServiceDelayStartTimer.Dispose();
                _webServiceDelayStartTimer = null;
            }
        }

        #region IServerCommand Members

        /// <summary>
        /// Every service method uses the same gate: the connected management server id must be
        /// non-empty and equal to the caller's. The Guid.Empty test rejects a request carrying an
        /// empty id even when the connected id is also empty. Here a rejected caller gets a
        /// FaultException with code Sender, error NotConnectedToRecordingServer, and the current
        /// site's server hostname as the reason.
        /// </summary>
        public GetVersionResp GetVersion(string token, GetVersionParams parameters)
        {
            var managementServerId = LPRService.SurveillanceSystemConnectionManager.ConnectedServerId;
            if (!managementServerId.Equals(Guid.Empty) && managementServerId.Equals(parameters.ManagementServerId))
            {
                return new GetVersionResp { Version = "1.0.428.1" };
            }
            else
            {
                var serviceFault = new ServiceFault(ErrorCode.NotConnectedToRecordingServer, EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname);
                var faultReason = new FaultReasonText(EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname, CultureInfo.InvariantCulture);
                throw new FaultException<ServiceFault>(serviceFault, new FaultReason(faultReason), new FaultCode("Sender"));
            }
        }

        /// <summary>
        /// Never throws for a rejected id; it sets AccessDenied in Errors instead. The tray
        /// controller's fixed id passes the gate even when no management server is connected.
        /// </summary>
        public GetStatusResp GetStatus(string token, GetStatusParams parameters)
        {
            var managementServerId = LPRService.SurveillanceSystemConnectionManager.ConnectedServerId;

            var resp = new GetStatusResp();

            if ((!managementServerId.Equals(Guid.Empty) && managementServerId.Equals(parameters.ManagementServerId)) || parameters.ManagementServerId.Equals(Constants.LPRTrayControllerId))
            {
                // Errors is a flag set built up with |=. For example, with the connection down,
                // the host open and the last poll 90 seconds ago, the result is ConnectionError |
                // PollingError.
                resp.Errors = ServiceErrors.None;
                if (!LPRService.SurveillanceSystemConnectionManager.IsConnected)
                    resp.Errors |= ServiceErrors.ConnectionError;
                if (!IsRunning)
                    resp.Errors |= ServiceErrors.ServiceNotRunning;
                if (DateTime.Now - _lastDetectedLicensePlatesPollTime > DetectedLicensePlatesPollErrorInterval)
                    resp.Errors |= ServiceErrors.PollingError;

                resp.Status = LPRService.StatusManager.GetServiceStatus();
                List<VideoSourceStatus> videoSourceStatuses = LPRService.VideoSourceManager.GetVideoSourceStatuses();
                resp.VideoSourceStatuses = videoSourceStatuses.ToArray();
            }
            else
            {
                // Status and VideoSourceStatuses are not filled in for a rejected caller.
                resp.Errors |= ServiceErrors.AccessDenied;
            }

            return resp;
        }


        /// <summary>
        /// Uses the same gate and fault as GetVersion, and returns the engine's country module list
        /// as an array.
        /// </summary>
        public GetIntradaCountryModulesResp GetIntradaCountryModules(string token, GetIntradaCountryModulesParams parameters)
        {
            var managementServerId = LPRService.SurveillanceSystemConnectionManager.ConnectedServerId;
            if (!managementServerId.Equals(Guid.Empty) && managementServerId.Equals(parameters.ManagementServerId))
            {
                var resp = new GetIntradaCountryModulesResp();

                List<string> countryModules = EngineInfo.GetCountryModules();
                resp.CountryModules = countryModules.ToArray();

                return resp;
            }
            else
            {
                var serviceFault = new ServiceFault(ErrorCode.NotConnectedToRecordingServer, EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname);
                var faultReason = new FaultReasonText(EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname, CultureInfo.InvariantCulture);
                throw new FaultException<ServiceFault>(serviceFault, new FaultReason(faultReason), new FaultCode("Sender"));
            }
        }


        /// <summary>
        /// Unlike most gated methods, a rejected caller gets null here rather than a fault.
        /// </summary>
        public GetDetectedLicensePlatesResp GetDetectedLicensePlates(string token, GetDetectedLicensePlatesParams parameters)
        {
            var managementServerId = LPRService.SurveillanceSystemConnectionManager.ConnectedServerId;
            if (!managementServerId.Equals(Guid.Empty) && managementServerId.Equals(parameters.ManagementServerId))
            {
                // Set only for accepted calls and before the plates are fetched, so a call that
                // fails while fetching still counts as a poll. CallHangTime is passed through
                // unchanged.
                _lastDetectedLicensePlatesPollTime = DateTime.Now;

                var resp = new GetDetectedLicensePlatesResp();

                List<DetectedLicensePlate> detectedLicensePlates = LPRService.VideoSourceManager.GetDetectedLicensePlates(parameters.CallHangTime);
                resp.DetectedLicensePlates = detectedLicensePlates.ToArray();

                return resp;
            }
            else
            {
                // Access denied
                return null;
            }
        }

        /// <summary>
        /// Forwards the notice to the connection manager and returns an empty acknowledgment.
        /// </summary>
        public SystemConfigurationHasChangedResp SystemConfigurationHasChanged(string token, SystemConfigurationHasChangedParams parameters)
        {
            var managementServerId = LPRService.SurveillanceSystemConnectionManager.ConnectedServerId;
            if (!managementServerId.Equals(Guid.Empty) && managementServerId.Equals(parameters.ManagementServerId))
            {
                LPRService.SurveillanceSystemConnectionManager.SystemConfigurationHasChanged();
                return new SystemConfigurationHasChangedResp();
            }
            else
            {
                var serviceFault = new ServiceFault(ErrorCode.NotConnectedToRecordingServer, EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname);
                var faultReason = new FaultReasonText(EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname, CultureInfo.InvariantCulture);
                throw new FaultException<ServiceFault>(serviceFault, new FaultReason(faultReason), new FaultCode("Sender"));
            }
        }

        public TestPreviewStartResp TestPreviewStart(string token, TestPreviewStartParams parameters)
        {
            var managementServerId = LPRService.SurveillanceSystemConnectionManager.ConnectedServerId;

            if (!managementServerId.Equals(Guid.Empty) && managementServerId.Equals(parameters.ManagementServerId))
            {
                // A null result is answered with an InvalidParameters fault rather than the
                // connection fault. The returned TestPreviewId is the key the other TestPreview
                // methods take.
                var item = VideoSourceItem.DeserializeItem(parameters.SerializedVideoSourceItem);
                if (item == null)
                {
                    var serviceFault = new ServiceFault(ErrorCode.InvalidParameters, "Invalid parameters.");
                    var faultReason = new FaultReasonText("Invalid parameters.", CultureInfo.InvariantCulture);
                    throw new FaultException<ServiceFault>(serviceFault, new FaultReason(faultReason), new FaultCode("Sender"));
                }

                return new TestPreviewStartResp { TestPreviewId = LPRService.TestPreviewVideoSourceManager.StartTestPreview(item) };
            }
            else
            {
                var serviceFault = new ServiceFault(ErrorCode.NotConnectedToRecordingServer, EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname);
                var faultReason = new FaultReasonText(EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname, CultureInfo.InvariantCulture);
                throw new FaultException<ServiceFault>(serviceFault, new FaultReason(faultReason), new FaultCode("Sender"));
            }
        }

        /// <summary>
        /// Passes TestPreviewId straight to the test-preview manager. Whatever that manager does
        /// with an unknown id decides the outcome.
        /// </summary>
        public TestPreviewStopResp TestPreviewStop(string token, TestPreviewStopParams parameters)
        {
            var managementServerId = LPRService.SurveillanceSystemConnectionManager.ConnectedServerId;

            if (!managementServerId.Equals(Guid.Empty) && managementServerId.Equals(parameters.ManagementServerId))
            {
                LPRService.TestPreviewVideoSourceManager.StopTestPreview(parameters.TestPreviewId);
                return new TestPreviewStopResp();
            }
            else
            {
                var serviceFault = new ServiceFault(ErrorCode.NotConnectedToRecordingServer, EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname);
                var faultReason = new FaultReasonText(EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname, CultureInfo.InvariantCulture);
                throw new FaultException<ServiceFault>(serviceFault, new FaultReason(faultReason), new FaultCode("Sender"));
            }
        }

        public TestPreviewGetStatusResp TestPreviewGetStatus(string token, TestPreviewGetStatusParams parameters)
        {
            var managementServerId = LPRService.SurveillanceSystemConnectionManager.ConnectedServerId;

            if (!managementServerId.Equals(Guid.Empty) && managementServerId.Equals(parameters.ManagementServerId))
            {
                return new TestPreviewGetStatusResp { VideoSourceStatus = LPRService.TestPreviewVideoSourceManager.GetTestPreviewStatus(parameters.TestPreviewId) };
            }
            else
            {
                var serviceFault = new ServiceFault(ErrorCode.NotConnectedToRecordingServer, EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname);
                var faultReason = new FaultReasonText(EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname, CultureInfo.InvariantCulture);
                throw new FaultException<ServiceFault>(serviceFault, new FaultReason(faultReason), new FaultCode("Sender"));
            }
        }

        /// <summary>
        /// Works like GetDetectedLicensePlates but for one test preview, and it does not update the
        /// poll time that GetStatus checks.
        /// </summary>
        public TestPreviewGetDetectedLicensePlatesResp TestPreviewGetDetectedLicensePlates(string token, TestPreviewGetDetectedLicensePlatesParams parameters)
        {
            var managementServerId = LPRService.SurveillanceSystemConnectionManager.ConnectedServerId;
            if (!managementServerId.Equals(Guid.Empty) && managementServerId.Equals(parameters.ManagementServerId))
            {
                var resp = new TestPreviewGetDetectedLicensePlatesResp();

                List<DetectedLicensePlate> detectedLicensePlates = LPRService.TestPreviewVideoSourceManager.GetTestPreviewDetectedLicensePlates(parameters.TestPreviewId, parameters.CallHangTime);
                resp.DetectedLicensePlates = detectedLicensePlates.ToArray();

                return resp;
            }
            else
            {
                var serviceFault = new ServiceFault(ErrorCode.NotConnectedToRecordingServer, EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname);
                var faultReason = new FaultReasonText(EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname, CultureInfo.InvariantCulture);
                throw new FaultException<ServiceFault>(serviceFault, new FaultReason(faultReason), new FaultCode("Sender"));
            }
        }

        #endregion
    }
}
