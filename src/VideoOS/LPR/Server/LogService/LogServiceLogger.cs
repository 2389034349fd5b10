/*
 * Sends LPR camera state changes to the surveillance system's log service, each as a severity and
 * a fixed text with the camera name appended. A new SOAP proxy is built for every entry. The
 * service address is fetched from the connection manager on each call, and when it is null the
 * entry is dropped without a line in the file log.
 */
using System;
using System.Net;
using VideoOS.Common.Proxy.Log;

namespace VideoOS.LPR.Server.LogService
{
    /// <summary>
    /// Writes LPR camera state changes to the surveillance system's log service. Nothing is written
    /// while the server is not connected.
    /// </summary>
    internal class LogServiceLogger
    {
        internal void VideoSourceStateChangedToOK(string name)
        {
            Write("Info", "LPR camera state changed to OK: " + name);
        }

        internal void VideoSourceStateChangedToWarning(string name)
        {
            Write("Warning", "LPR camera state changed to warning: " + name);
        }

        internal void VideoSourceStateChangedToError(string name)
        {
            Write("Error", "LPR camera state changed to error: " + name);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        private static void Write(string severity, string message)
        {
            Uri uri = LPRService.SurveillanceSystemConnectionManager.GetLogServiceUri();
            if (uri == null)
            {
                return;
            }
            try
            {
                var logService = new VideoOS.Common.Proxy.Log.LogService();
                logService.Url = uri.ToString();
                logService.Credentials = CredentialCache.DefaultNetworkCredentials;
                // Uses the connection manager's current token and the process's Windows
                // credentials. Any failure is only written to the local file log, so a state
                // change never throws out of these methods.
                logService.WriteEntry(LPRService.SurveillanceSystemConnectionManager.Token, "LPR Server", severity, message);
            }
            catch (Exception e)
            {
                LPRService.FileLogger.LogInfo("Failed to write to the log service: " + e.Message);
            }
        }
    }
}
