/*
 * Announces this server's command API to the management server's registration service, using an
 * address built from the machine name and configured port and the server id stored in the
 * registry. Any failure is written to the file log and swallowed, so the caller goes on
 * unregistered.
 */
using System;
using System.Globalization;
using System.Net;
using VideoOS.Common.Proxy.ServiceRegistrationService;
using VideoOS.LPR.Common;
using VideoOS.LPR.Common.Config;
using VideoOS.LPR.Common.WCF;

namespace VideoOS.LPR.Server.SurveillanceSystemConnection
{
    /// <summary>
    /// Registers this LPR server's API with the management server's service registration service.
    /// </summary>
    internal static class ServiceRegistration
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        internal static void RegisterServer()
        {
            string apiUri = String.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/LPR/ServerCommand", Environment.MachineName, WebServiceSettings.ServerWebServicePort);
            try
            {
                var registrationService = new RegistrationService();
                registrationService.Url = new Uri(LPRServerRegistryHelper.ServerUri, "ManagementServer/ServiceRegistrationService.asmx").ToString();
                registrationService.Credentials = CredentialCache.DefaultNetworkCredentials;
                // new Guid throws FormatException on a malformed registry id, and the catch below
                // turns that into a log line like any network error.
                registrationService.RegisterService(LPRService.SurveillanceSystemConnectionManager.Token, Constants.LPRServerKind, new Guid(LPRServerRegistryHelper.LPRServerId), "LPR Server", apiUri);
                LPRService.FileLogger.LogInfo("LPR server registered with the management server: " + apiUri);
            }
            catch (Exception e)
            {
                LPRService.FileLogger.LogInfo("Failed to register the LPR server with the management server: " + e.Message);
            }
        }
    }
}
