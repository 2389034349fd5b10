using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Timers;
using VideoOS.Common.Proxy.Server;
using VideoOS.LPR.Common;
using VideoOS.LPR.Common.Config;
using VideoOS.Platform;
using VideoOS.Platform.Login;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.SDK.Platform;
using MIPEnvironment = VideoOS.Platform.SDK.Environment;
using System.Threading;
using System.Globalization;

namespace VideoOS.LPR.Server.SurveillanceSystemConnection
{
    /// <summary>
    /// Manages the MIP Environment based connection to the surveillance system.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification="Close method replaces the dispose pattern")]
    internal class SurveillanceSystemConnectionManager
    {
        #region Private fields
        private readonly static Guid LPRServerId;
        private object _pluginConfigurationChangedReceiverRegistrationObject;
        private Uri _serverUri;
        private string _serverUserName;
        private string _serverPassword;
        private bool _serverADUser;
        private LoginSettings _loginSettings;
        private System.Timers.Timer _connectTimer;
        private Thread _recordingServerMonitorThread;
        private volatile bool _closeRecordingServerMonitorThread;
        #endregion

        #region Private constructors
        /// <summary>
        /// Static constructor.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification="MIP environment must be initialized somewhere.")]
        static SurveillanceSystemConnectionManager()
        {
            // Runs once per AppDomain before first use. The MIP environment must be initialized
            // before any AddServer or Login call.
            LPRServerId = new Guid(LPRServerRegistryHelper.LPRServerId);
            MIPEnvironment.Initialize();
        }
        #endregion

        #region Internal events
        /// <summary>
        /// Raised when the connection to the surveillance system changes.
        /// Is raised by the surveillance system connection manager thread.
        /// Event listeners must use Control.BeginInvoke to make thread safe calls.
        /// </summary>
        internal event EventHandler IsConnectedChanged;

        /// <summary>
        /// Raised when the login token changes.
        /// Is raised by the surveillance system connection manager thread.
        /// Event listeners must use Control.BeginInvoke to make thread safe calls.
        /// </summary>
        internal event EventHandler TokenChanged;

        /// <summary>
        /// Raised when the configuration of this plugin changes in the surveillance system.
        /// Is raised by the surveillance system connection manager thread.
        /// Event listeners must use Control.BeginInvoke to make thread safe calls.
        /// </summary>
        internal event EventHandler PluginConfigurationChanged;

        /// <summary>
        /// Raised when the configuration of the surveillance system changes.
        /// Is raised by the surveillance system connection manager thread.
        /// Event listeners must use Control.BeginInvoke to make thread safe calls.
        /// </summary>
        internal event EventHandler SystemConfigurationChanged;

        /// <summary>
        /// Raised when a recording server fails over to its backup, causing its web server URI to change.
        /// Is raised by the surveillance system connection manager thread.
        /// Event listeners must use Control.BeginInvoke to make thread safe calls.
        /// </summary>
        internal event RecordingServerUriChangedEventHandler RecordingServerUriChanged;
        #endregion

        #region Internal properties
        /// <summary>
        /// Returns whether a connection to the surveillance system is established or not.
        /// </summary>
        internal bool IsConnected
        {
            get
            {
                return _loginSettings != null;
            }
        }

        /// <summary>
        /// Returns the server ID of the surveillance system that the plugin is connected to.
        /// Returns Guid.Empty if the plugin is not connected to a surveillance system.
        /// </summary>
        internal Guid ConnectedServerId
        {
            get
            {
                if (_loginSettings == null)
                    return Guid.Empty;
                return _loginSettings.Guid;
            }
        }

        /// <summary>
        /// Returns the login token of the surveillance system that the plugin is connected to.
        /// Returns an empty string if the plugin is not connected to a surveillance system.
        /// </summary>
        internal string Token
        {
            get
            {
                if (_loginSettings != null)
                {
                    return _loginSettings.Token;
                }
                return string.Empty;
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Initializes the manager instance.
        /// </summary>
        /// <param name="serverUri">URI of the surveillance system</param>
        /// <param name="serverUserName">Username to use when connecting to surveillance system</param>
        /// <param name="serverPassword">Password to use when connecting to surveillance system</param>
        /// <param name="serverADUser">True if AD user, False if basic user</param>
        internal void Init(Uri serverUri, string serverUserName, string serverPassword, bool serverADUser)
        {
            _serverUri = serverUri;
            _serverUserName = serverUserName;
            _serverPassword = serverPassword;
            _serverADUser = serverADUser;

            // Setup connect timer
            _connectTimer = new System.Timers.Timer();
            // Retry period for reconnecting: 10 s between login attempts while the service is
            // disconnected.
            _connectTimer.Interval = 10000;
            _connectTimer.Elapsed += new ElapsedEventHandler(_connectTimer_Elapsed);

            // Connect to the surveillance system
            lock (this)
            {
                Login();
            }

            // We are prepared to handle events now, register with management server Management Application service
            if (IsConnected)
            {
                lock (this)
                {
                    ServiceRegistration.RegisterServer();
                }
                _firstLogin = false;

                if (IsConnectedChanged != null)
                {
                    IsConnectedChanged(this, new EventArgs());
                }
                if (TokenChanged != null)
                {
                    TokenChanged(this, new EventArgs());
                }
            }
            else
            {
                // If we are not connected to the surveillance system, try to connect again later
                _connectTimer.Start();
            }
        }

        /// <summary>
        /// Called by the action handler when the system configuration changed.
        /// </summary>
        internal void SystemConfigurationHasChanged()
        {
            LPRService.FileLogger.LogInfo("Server system configuration has changed. Reconnecting to surveillance system.");

            // Reload configuration by logging in again
            lock (this)
            {
                // Logout followed by Login reloads the whole configuration. The map of recording
                // servers is rebuilt, and a new monitor thread starts from a full change list.
                Logout();
                Login();
            }

            // Log result and fire events
            if (IsConnected)
            {
                LPRService.FileLogger.LogInfo("Successfully reconnected to surveillance system.");
                if (SystemConfigurationChanged != null)
                {
                    SystemConfigurationChanged(this, new EventArgs());
                }
            }
            else
            {
                LPRService.FileLogger.LogInfo("Failed to reconnect to the surveillance system.");
                // If we are not connected to the surveillance system, try to connect again later
                _connectTimer.Start();
                if (IsConnectedChanged != null)
                {
                    IsConnectedChanged(this, new EventArgs());
                }
            }
            // Always raised, because the token changes on both success and failure. On failure it
            // becomes an empty string.
            if (TokenChanged != null)
            {
                TokenChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// If the plugin is connected to a surveillance system, this method
        /// returns the URI of the Log Service.
        /// If the plugin is not connected to a surveillance system, null is returned.
        /// </summary>
        /// <returns>URI of the Log service or null</returns>
        internal Uri GetLogServiceUri()
        {
            // Default to null, if we are not connected to a surveillance system
            Uri uri = null;
            lock (this)
            {
                if (IsConnected)
                {
                    // Get configured URIs for the Log Service registered on the surveillance system server
                    List<Configuration.ServiceURIInfo> uriInfoList = Configuration.Instance.GetRegisteredServiceUriInfo(Configuration.LogServiceId, Configuration.Instance.ServerFQID.ServerId);

                    // Pick the first URI
                    if (uriInfoList.Count > 0)
                    {
                        if (uriInfoList[0].UriArray.Count > 0)
                        {
                            // Only the first URI of the first registration is used. If that URI
                            // cannot be parsed, the result stays null.
                            Uri.TryCreate(uriInfoList[0].UriArray[0], UriKind.Absolute, out uri);
                        }
                    }
                }
            }
            return uri;
        }

        /// <summary>
        /// If the plugin is connected to a surveillance system, this method
        /// returns the configured camera items added to the LPR server in
        ///LPR Server Options.
        /// If the plugin is not connected to the surveillance system, an empty
        /// list is returned.
        /// </summary>
        /// <returns>Camera items</returns>
        internal List<VideoSourceItem> GetVideoSourceItems()
        {
            // Default to an empty list, if we are not connected to a surveillance system
            List<VideoSourceItem> videoSourceItems = new List<VideoSourceItem>();

            lock (this)
            {
                if (IsConnected)
                {
                    // Create LPR server item
                    Item lprServerItem = new Item(new FQID(new ServerId("", "", 0, LPRServerId), Guid.Empty, LPRServerId, FolderType.No, Constants.LPRServerKind), "");

                    // Ask surveillance system for the tree of configured items (cameras, types of events etc.) added to the LPR server in LPR Server Options
                    List<Item> items = Configuration.Instance.GetItemConfigurations(Constants.LPRPluginDefId, lprServerItem, Constants.LPRVideoSourceKind);

                    // Convert returned items to a list of video source items
                    if (items != null)
                    {
                        videoSourceItems.AddRange(items.ConvertAll(item => new VideoSourceItem(item)));
                    }
                }
            }
            // Cleanup to remove disabled cameras configured in previous versions of the plugin
            List<VideoSourceItem> disabledItemList = new List<VideoSourceItem>();
            foreach (VideoSourceItem videoSourceItemToRemove in videoSourceItems)
            {
                string enabledPropertyValue;
                bool enabled;
                // A missing, unparsable or false "Enabled" property counts as disabled. For
                // example, "true" keeps the camera, while "yes" or an absent value removes it.
                if ((videoSourceItemToRemove.Properties.TryGetValue("Enabled", out enabledPropertyValue) == false) || (bool.TryParse(enabledPropertyValue, out enabled) == false) || (enabled == false))
                {
                    disabledItemList.Add(videoSourceItemToRemove);
                }
            }
            // Removal happens in a second pass, because changing the list while it is being
            // enumerated would throw.
            foreach (VideoSourceItem videoSourceItemToRemove in disabledItemList)
            {
                videoSourceItems.Remove(videoSourceItemToRemove);
            }
            return videoSourceItems;
        }

        /// <summary>
        /// If the plugin is connected to a surveillance system, this method
        /// returns a configuration item.
        /// If the plugin is not connected to a surveillance system, null is
        /// returned.
        /// </summary>
        /// <param name="fqid">Item FQID</param>
        /// <returns>Item or null</returns>
        internal Item GetItem(FQID fqid)
        {
            Item item = null;
            lock (this)
            {
                if (IsConnected)
                {
                    item = Configuration.Instance.GetItem(fqid);
                }
            }
            return item;
        }

        /// <summary>
        /// Closes the connection to the surveillance system.
        /// </summary>
        internal void Close()
        {
            lock (this)
            {
                if (_connectTimer != null)
                {
                    // The timer is stopped and detached under the lock, so a pending tick cannot
                    // start a new Login after Close.
                    _connectTimer.Enabled = false;
                    _connectTimer.Stop();
                    _connectTimer.Elapsed -= new ElapsedEventHandler(_connectTimer_Elapsed);
                    _connectTimer.Dispose();
                    _connectTimer = null;
                }
                Logout();
            }
        }

        /// <summary>
        /// Returns the latest known web server URI of a recording server.
        /// The web server URI of the recording server may change after failover to the backup recording server.
        /// </summary>
        /// <param name="id">Id of the recording server</param>
        /// <returns>The web server URI of the recording server or null if recording server ID is unknown</returns>
        internal Uri RecordingServerUri(Guid id)
        {
            // Uses its own lock and not this instance, so lookups do not wait behind a login or a
            // monitor thread join.
            lock (_recordingServersLock)
            {
                Uri uri;
                if (_recordingServers.TryGetValue(id, out uri))
                {
                    return uri;
                }
            }
            return null;
        }

        #endregion

        #region Private methods
        private Dictionary<Guid, Uri> _recordingServers = new Dictionary<Guid, Uri>();
        private object _recordingServersLock = new object();
        private bool _firstLogin = true;

        /// <summary>
        /// Monitors for failover of recording servers.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RecordingServerFailoverMonitor()
        {
            try
            {
                // The first QueryChanges call uses this date so that every recorder is reported
                // once. The map is then filled and the URI event is raised for each recorder that
                // is not yet known.
                DateTime lastChange = new DateTime(1753, 1, 10); // Same date as when the server returns all changes
                DateTime lastPollTime = DateTime.MinValue;
                ServerCommandService serverCommandService = new ServerCommandService();
                var uriBuilder = new UriBuilder(_serverUri);
                uriBuilder.Path = @"serverAPI/servercommandservice.asmx";
                serverCommandService.Url = uriBuilder.ToString();
                serverCommandService.Credentials = CredentialCache.DefaultNetworkCredentials;

                while (_closeRecordingServerMonitorThread == false)
                {
                    // Poll management server for changes every 20 seconds
                    if (lastPollTime.AddMilliseconds(20000).CompareTo(DateTime.UtcNow) < 0)
                    {
                        string token = Token;
                        // An empty token means the service is logged out or the token is being
                        // renewed. The poll is skipped without moving lastPollTime, so it is
                        // retried within 100 ms.
                        if (string.IsNullOrWhiteSpace(token) == false)
                        {
                            // The poll time is set before the call, so a failing server is retried
                            // every 20 s and not in a tight loop.
                            lastPollTime = DateTime.UtcNow;
                            try
                            {
                                Change[] changes = serverCommandService.QueryChanges(token, lastChange);
                                foreach (Change change in changes)
                                {
                                    if (change.ChangeType.Recorder)
                                    {
                                        Guid idOfChangedRecorder;
                                        if (Guid.TryParse(change.Id, out idOfChangedRecorder))
                                        {
                                            // A recorder changed, perhaps failover occured, get the recorder info
                                            RecorderInfo recorderInfo = serverCommandService.QueryRecorderInfo(token, idOfChangedRecorder);
                                            if (recorderInfo != null)
                                            {
                                                // Remember the time of the latest change and get info about next changes since then when polling the management server again
                                                if (lastChange < recorderInfo.LastModified)
                                                {
                                                    lastChange = recorderInfo.LastModified;
                                                }

                                                // Update the recording server URI map with the new web server URI
                                                lock (_recordingServersLock)
                                                {
                                                    // Throws if WebServerUri is not a valid absolute
                                                    // URI. The catch below then abandons the rest of
                                                    // this poll's change list, and lastChange keeps the
                                                    // value it had reached.
                                                    Uri uri = new Uri(recorderInfo.WebServerUri);
                                                    Uri existingValue;
                                                    if (_recordingServers.TryGetValue(recorderInfo.RecorderId, out existingValue))
                                                    {
                                                        // Compares with the Uri inequality operator, so the
                                                        // event is raised only when the address really
                                                        // differs. A repeated change report with the same
                                                        // URI is ignored.
                                                        if (uri != existingValue)
                                                        {
                                                            _recordingServers[recorderInfo.RecorderId] = uri;
                                                            if (RecordingServerUriChanged != null)
                                                            {
                                                                RecordingServerUriChanged(this, recorderInfo.RecorderId, uri);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        _recordingServers[recorderInfo.RecorderId] = uri;
                                                        if (RecordingServerUriChanged != null)
                                                        {
                                                            RecordingServerUriChanged(this, recorderInfo.RecorderId, uri);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                LPRService.FileLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "RecordingServerFailoverMonitor: Failed to poll management server for failover information. The management server returned the following exception message: {0}", e.Message));
                            }
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            catch (Exception e)
            {
                LPRService.FileLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "RecordingServerFailoverMonitor: Failed to poll management server for failover information. Error in thread loop: {0}", e.Message));
            }
        }

        /// <summary>
        /// Message receiver for PluginConfigurationChanged messages send by this plugin on the MIP runtime.
        /// Used when items are added and removed with the configuration window.
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="sender">Sender FQID</param>
        /// <param name="related">Related FQID</param>
        /// <returns>null</returns>
        private object PluginConfigurationChangedReceiver(Message message, FQID sender, FQID related)
        {
            // Only changes to LPR video source items reload this plugin's configuration. Other
            // configuration change messages are ignored.
            if (message.RelatedFQID.Kind == Constants.LPRVideoSourceKind)
            {
                // Reload configuration and fire event
                Configuration.Instance.RefreshConfiguration(Constants.LPRPluginDefId);
                if (PluginConfigurationChanged != null)
                {
                    PluginConfigurationChanged(this, new EventArgs());
                }
            }
            return null;
        }

        /// <summary>
        /// Called by the connect timer while the plugin is not connected to the surveillance system.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void _connectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool oldConnected;
            lock (this)
            {
                // A tick that waited for Close finds the timer gone and does nothing.
                if (_connectTimer == null)
                {
                    return;
                }
                // Stopped under the lock so a timer tick cannot overlap a running login. The timer
                // is restarted only while the service is still disconnected.
                _connectTimer.Stop();

                // Try to connect again
                oldConnected = IsConnected;
                if (IsConnected == false)
                {
                    Login();
                }
                if (IsConnected)
                {
                    // Registration with the management server happens once per process. Later
                    // reconnects skip it. If Init connected at once, it already cleared this flag.
                    if (_firstLogin)
                    {
                        ServiceRegistration.RegisterServer();
                        _firstLogin = false;
                    }
                }
                else
                {
                    // If we are not connected to the surveillance system, try to connect again later
                    _connectTimer.Start();
                }
            }
            if (oldConnected != IsConnected)
            {
                if (IsConnectedChanged != null)
                {
                    IsConnectedChanged(this, new EventArgs());
                }
                if (TokenChanged != null)
                {
                    TokenChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Called when a new login token is received. Since the surveillance system connection is build over HTTP
        /// no real connection is know to exist. We have to assume that a connection exist as long as we get tokens.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void _loginSettings_TokenChangedEvent(object sender, EventArgs e)
        {
            // This value is read outside the lock, so IsConnectedChanged fires only when this
            // handler itself changed the state.
            bool oldConnected = IsConnected;
            lock (this)
            {
                // MIP signals a lost connection by an empty token. The only way to notice a
                // dropped HTTP link is to log out here and let the connect timer retry every 10 s.
                if (string.IsNullOrWhiteSpace(_loginSettings.Token))
                {
                    LPRService.FileLogger.LogInfo("The connection to the surveillance system has been lost. Disconnecting.");
                    Logout();
                    // Logout has removed this handler from the login settings, so no further token
                    // events come until the timer's Login registers it again.
                    _connectTimer.Start();
                }
                else
                {
                    LPRService.FileLogger.LogInfo("Token updated.");
                }
            }
            if (oldConnected != IsConnected)
            {
                if (IsConnectedChanged != null)
                {
                    IsConnectedChanged(this, new EventArgs());
                }
            }
            if (TokenChanged != null)
            {
                TokenChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Tries to connect to the surveillance system.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        private void Login()
        {
            LPRService.FileLogger.LogInfo("Connecting to surveillance system. URI: " + _serverUri);

            // Explicit credentials are used if either the user name or the password is set. With
            // both empty, the service account's default network credentials are used. A user in AD
            // gets Negotiate, any other user gets Basic.
            if ((string.IsNullOrEmpty(_serverUserName) == false) || (string.IsNullOrEmpty(_serverPassword) == false))
            {
                MIPEnvironment.AddServer(_serverUri, Util.BuildCredentialCache(_serverUri, _serverUserName, _serverPassword, _serverADUser ? "Negotiate" : "Basic"), false);
            }
            else
            {
                MIPEnvironment.AddServer(_serverUri, CredentialCache.DefaultNetworkCredentials, false);
            }

            try
            {
                // Log in synchronously
                MIPEnvironment.Login(_serverUri, false);
                
                // Exactly one cached login setting is expected, because RemoveAllServers runs on
                // every logout and on every failed login. Any other count is treated as not
                // connected.
                if (LoginSettingsCache.LoginSettings.Count == 1)
                {
                    _loginSettings = LoginSettingsCache.LoginSettings[0];
                }
                else
                {
                    LPRService.FileLogger.LogInfo("Failed to connect to surveillance system. Login settings not available.");
                }
            }
            catch (ServerNotFoundMIPException)
            {
                LPRService.FileLogger.LogInfo("Failed to connect to surveillance system. Server not found.");
            }
            catch (LoginFailedInternalMIPException)
            {
                LPRService.FileLogger.LogInfo("Failed to connect to surveillance system. Server not found.");
            }
            catch (InvalidCredentialsMIPException)
            {
                LPRService.FileLogger.LogInfo("Failed to connect to surveillance system. Invalid creadentials.");
            }
            catch (Exception)
            {
                LPRService.FileLogger.LogInfo("Failed to connect to surveillance system. Unknown error.");
            }

            if (IsConnected)
            {
                LPRService.FileLogger.LogInfo("Successfully connected to surveillance system.");

                // Register for Token changes
                _loginSettings.TokenChangedEvent += new EventHandler(_loginSettings_TokenChangedEvent);

                // Initialize the configuration
                // N.B. Do always refresh configuration, when connecting to the surveillance system.
                // Configuration can be changed manually after disconnect, that we have missed,
                // whithout sending any ConfigurationChanged indication for this plugin.
                Configuration.Instance.RefreshConfiguration(Constants.LPRPluginDefId);

                // Enable configuration change notifications
                EnvironmentManager.Instance.EnableConfigurationChangedService = true;

                // Register receiver, not using HandleMessageSynchronously because the calling thread
                // might cause deadlocks with the MIP sdk
                _pluginConfigurationChangedReceiverRegistrationObject = EnvironmentManager.Instance.RegisterReceiver(PluginConfigurationChangedReceiver, new MessageIdFilter("Server.ConfigurationChangedIndication"));

                // Fetch management server URI
                List<Item> serverItemList = Configuration.Instance.GetItemsByKind(Guid.Empty, ItemHierarchy.Both);
                if (serverItemList.Count > 0)
                {
                    foreach (Item serverItem in serverItemList)
                    {
                        if (serverItem.FQID != null && serverItem.FQID.ServerId != null && serverItem.FQID.ServerId.ServerType == "XPCO")
                        {
                            if (serverItem.HasChildren == HasChildren.Yes || serverItem.HasChildren == HasChildren.LazyLoaded)
                            {
                                try
                                {
                                    List<Item> recordingServerItemList = serverItem.GetChildren();
                                    if (recordingServerItemList != null)
                                    {
                                        foreach (Item recordingServerItem in recordingServerItemList)
                                        {
                                            if (recordingServerItem.FQID != null && recordingServerItem.FQID.ServerId != null && recordingServerItem.FQID.ServerId.ServerType == "XPCORS")
                                            {
                                                lock (_recordingServersLock)
                                                {
                                                    _recordingServers[recordingServerItem.FQID.ServerId.Id] = recordingServerItem.FQID.ServerId.Uri;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // Ignore server error
                                    // All recording servers not found, the appropriate requests to the recording server will timeout
                                }
                            }
                        }
                    }
                }

                // Initialize repository access to support recordings on multiple recording servers
                FQID currentSite = EnvironmentManager.Instance.CurrentSite;
                // The failover monitor runs only when the current site is an XPCO management
                // server. Otherwise the map keeps only the URIs found at login.
                if ((currentSite != null) && (currentSite.Kind == Kind.Server) && (currentSite.ServerId != null) && (currentSite.ServerId.ServerType == "XPCO"))
                {
                    // A new monitor thread is started on every successful login. Logout joins it
                    // first, so at most one thread runs at a time while the calls keep the order
                    // Login, Logout, Login.
                    _recordingServerMonitorThread = new Thread(RecordingServerFailoverMonitor);
                    _recordingServerMonitorThread.Name = "RecordingServerMonitorThread";
                    _closeRecordingServerMonitorThread = false;
                    _recordingServerMonitorThread.Start();
                }
            }
            else
            {
                // Clean up after unsuccessful connect
                MIPEnvironment.RemoveAllServers();
                lock (_recordingServersLock)
                {
                    _recordingServers.Clear();
                }
            }
        }

        /// <summary>
        /// Disconnects from the surveillance system, if connected.
        /// </summary>
        private void Logout()
        {
            // Does nothing when not connected. This makes a repeated Logout, and Close after a
            // lost connection, harmless.
            if (IsConnected)
            {
                // Stop any monitor threads
                if (_recordingServerMonitorThread != null)
                {
                    _closeRecordingServerMonitorThread = true;
                    // Waits for the monitor thread to see the flag and leave its loop. That takes
                    // up to 100 ms of sleep plus any SOAP call in progress. The caller holds the
                    // lock on this instance during the wait, so the monitor thread must never take
                    // that lock. Reading Token does not take it.
                    _recordingServerMonitorThread.Join();
                    _recordingServerMonitorThread = null;
                }

                // Unsubscribes before the reference is cleared. Once _loginSettings is null,
                // IsConnected is false, and Token returns an empty string to the monitor.
                _loginSettings.TokenChangedEvent -= new EventHandler(_loginSettings_TokenChangedEvent);
                _loginSettings = null;
                EnvironmentManager.Instance.EnableConfigurationChangedService = false;
                if (_pluginConfigurationChangedReceiverRegistrationObject != null)
                {
                    EnvironmentManager.Instance.UnRegisterReceiver(_pluginConfigurationChangedReceiverRegistrationObject);
                    _pluginConfigurationChangedReceiverRegistrationObject = null;
                }

                MIPEnvironment.Logout(_serverUri);
                MIPEnvironment.RemoveAllServers();
                lock (_recordingServersLock)
                {
                    _recordingServers.Clear();
                }
            }
        }
        #endregion
    }
}
