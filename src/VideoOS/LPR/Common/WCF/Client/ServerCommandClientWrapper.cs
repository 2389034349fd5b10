/*
 * Opens a WCF channel to one LPR server's command endpoint and forwards each IServerCommand call
 * to it unchanged. Callers therefore use the same interface the contract declares. One factory and
 * one channel are made in the constructor and shared by every call, and Close ends them. The
 * binding and the object-graph limit come from WebServiceSettings.
 */
using System.ServiceModel;
using VideoOS.LPR.Common.WCF.DataContracts;
using VideoOS.LPR.Common.WCF.Server;

namespace VideoOS.LPR.Common.WCF.Client
{
    /// <summary>
    /// Client of an LPR server's API at baseUri + "/LPR/ServerCommand".
    /// </summary>
    public class ServerCommandClientWrapper : IServerCommand
    {
        private readonly ChannelFactory<IServerCommand> _factory;
        private readonly IServerCommand _channel;

        public ServerCommandClientWrapper(string baseUri)
        {
            _factory = new ChannelFactory<IServerCommand>(WebServiceSettings.CreateServerHttpBinding(), new EndpointAddress(baseUri + "/LPR/ServerCommand"));
            // This must come before CreateChannel, which opens the factory and fixes the
            // endpoint's operation behaviors. It raises MaxItemsInObjectGraph so large plate lists
            // can deserialize.
            WebServiceSettings.SetMaxItemsInObjectGraph(_factory.Endpoint);
            _channel = _factory.CreateChannel();
        }

        public void Close()
        {
            try
            {
                // Close throws CommunicationException when the factory is faulted. Abort then
                // tears it down without a graceful close. Other exceptions, such as a
                // TimeoutException, pass through.
                _factory.Close();
            }
            catch (CommunicationException)
            {
                _factory.Abort();
            }
        }

        /// <summary>
        /// Each call goes straight to the shared channel. A declared server fault arrives as
        /// FaultException&lt;ServiceFault&gt;.
        /// </summary>
        public GetVersionResp GetVersion(string token, GetVersionParams parameters) => _channel.GetVersion(token, parameters);

        public GetStatusResp GetStatus(string token, GetStatusParams parameters) => _channel.GetStatus(token, parameters);

        public GetIntradaCountryModulesResp GetIntradaCountryModules(string token, GetIntradaCountryModulesParams parameters) => _channel.GetIntradaCountryModules(token, parameters);

        public GetDetectedLicensePlatesResp GetDetectedLicensePlates(string token, GetDetectedLicensePlatesParams parameters) => _channel.GetDetectedLicensePlates(token, parameters);

        public SystemConfigurationHasChangedResp SystemConfigurationHasChanged(string token, SystemConfigurationHasChangedParams parameters) => _channel.SystemConfigurationHasChanged(token, parameters);

        public TestPreviewStartResp TestPreviewStart(string token, TestPreviewStartParams parameters) => _channel.TestPreviewStart(token, parameters);

        public TestPreviewStopResp TestPreviewStop(string token, TestPreviewStopParams parameters) => _channel.TestPreviewStop(token, parameters);

        public TestPreviewGetStatusResp TestPreviewGetStatus(string token, TestPreviewGetStatusParams parameters) => _channel.TestPreviewGetStatus(token, parameters);

        public TestPreviewGetDetectedLicensePlatesResp TestPreviewGetDetectedLicensePlates(string token, TestPreviewGetDetectedLicensePlatesParams parameters) => _channel.TestPreviewGetDetectedLicensePlates(token, parameters);
    }
}
