/*
 * Declares the LPR server's WCF contract: nine operations. Each takes the caller's token and a
 * Params object derived from ParamsBase, and returns its own Resp type. ServerCommandClientWrapper
 * implements this interface by forwarding every call to a channel built from it. Each operation
 * declares ServiceFault, so a client gets the error code and message as
 * FaultException<ServiceFault>.
 */
using System.ServiceModel;
using VideoOS.LPR.Common.WCF.DataContracts;

namespace VideoOS.LPR.Common.WCF.Server
{
    /// <summary>
    /// The LPR server's API. Every call names the management server of its caller.
    /// </summary>
    [ServiceContract(Namespace = WebServiceSettings.Namespace)]
    public interface IServerCommand
    {
        /// <summary>
        /// With no explicit names, the operation name and the contract namespace form the SOAP
        /// action. Renaming a method therefore breaks peers built against the old name.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        GetVersionResp GetVersion(string token, GetVersionParams parameters);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        GetStatusResp GetStatus(string token, GetStatusParams parameters);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        GetIntradaCountryModulesResp GetIntradaCountryModules(string token, GetIntradaCountryModulesParams parameters);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        GetDetectedLicensePlatesResp GetDetectedLicensePlates(string token, GetDetectedLicensePlatesParams parameters);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        SystemConfigurationHasChangedResp SystemConfigurationHasChanged(string token, SystemConfigurationHasChangedParams parameters);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        TestPreviewStartResp TestPreviewStart(string token, TestPreviewStartParams parameters);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        TestPreviewStopResp TestPreviewStop(string token, TestPreviewStopParams parameters);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        TestPreviewGetStatusResp TestPreviewGetStatus(string token, TestPreviewGetStatusParams parameters);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        TestPreviewGetDetectedLicensePlatesResp TestPreviewGetDetectedLicensePlates(string token, TestPreviewGetDetectedLicensePlatesParams parameters);
    }
}
