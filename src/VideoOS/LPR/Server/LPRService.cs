using System;
using System.Configuration;
using System.IO;
using System.ServiceProcess;
using VideoOS.LPR.Common.Config;
using VideoOS.LPR.Server.Log;
using VideoOS.LPR.Server.LogService;
using VideoOS.LPR.Server.SurveillanceSystemConnection;
using VideoOS.LPR.Server.VideoSources;
using VideoOS.LPR.Server.WebService;

namespace VideoOS.LPR.Server
{
    /// <summary>
    /// The LPR server service. Its parts are static, so every class of the server reaches them.
    /// </summary>
    public class LPRService : ServiceBase
    {
        private WebServiceManager _webServiceManager;

        public LPRService()
        {
            // The name the tray controller looks the service up by.
            ServiceName = "Calbevia XProtect LPR Server";
        }

        internal static FileLogger FileLogger { get; private set; }
        internal static SurveillanceSystemConnectionManager SurveillanceSystemConnectionManager { get; private set; }
        internal static StatusManager StatusManager { get; private set; }
        internal static VideoSourceManager VideoSourceManager { get; private set; }
        internal static TestPreviewVideoSourceManager TestPreviewVideoSourceManager { get; private set; }
        internal static LogServiceLogger LogServiceLogger { get; private set; }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Connects to the surveillance system with the registry's settings, starts the LPR cameras and
        /// opens the API.
        /// </summary>
        public void StartService()
        {
            // The engine and its country modules lie beside the server's exe, where EngineInfo and
            // EngineProcess look for them; no host starts a service in that folder. The code base is
            // the exe's own place even where a host runs a shadow copy.
            Environment.CurrentDirectory = Path.GetDirectoryName(new Uri(typeof(LPRService).Assembly.CodeBase).LocalPath);
            FileLogger = new FileLogger(Path.Combine(Program.AppDataPath, ConfigurationManager.AppSettings["LogFilename"] ?? "LPRServer.log"));
            FileLogger.LogInfo("Starting LPR server.");
            StatusManager = new StatusManager();
            LogServiceLogger = new LogServiceLogger();

            SurveillanceSystemConnectionManager = new SurveillanceSystemConnectionManager();
            SurveillanceSystemConnectionManager.Init(LPRServerRegistryHelper.ServerUri, LPRServerRegistryHelper.ServerUserName, LPRServerRegistryHelper.ServerPassword, LPRServerRegistryHelper.ServerADUser);

            VideoSourceManager = new VideoSourceManager();
            VideoSourceManager.Init();
            TestPreviewVideoSourceManager = new TestPreviewVideoSourceManager();
            TestPreviewVideoSourceManager.Init();

            _webServiceManager = new WebServiceManager();
            _webServiceManager.Init();
            IsRunning = true;
        }

        /// <summary>
        /// Closes the API, stops every LPR camera (queued plates go to the cache file) and disconnects.
        /// </summary>
        public void StopService()
        {
            FileLogger.LogInfo("Stopping LPR server.");
            _webServiceManager.Close();
            TestPreviewVideoSourceManager.Close();
            VideoSourceManager.Close();
            SurveillanceSystemConnectionManager.Close();
            IsRunning = false;
            FileLogger.LogInfo("LPR server stopped.");
        }

        protected override void OnStart(string[] args)
        {
            StartService();
        }

        protected override void OnStop()
        {
            StopService();
        }
    }
}
