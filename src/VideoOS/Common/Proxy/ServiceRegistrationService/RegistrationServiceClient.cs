/*
 * Registers a service with the management server's service registration service over SOAP. The
 * token, a type Guid, an instance Guid, a name and a URI are sent in that order, and nothing is
 * returned. A fault from the server comes back as an exception from Invoke.
 */
#pragma warning disable 1591

namespace VideoOS.Common.Proxy.ServiceRegistrationService {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using VideoOS.Web.Services;

    /// <summary>
    /// Client of the management server's service registration service: RegisterService only.
    /// </summary>
    [WebServiceBinding(Name="RegistrationServiceSoap", Namespace=Namespaces.ServiceRegistrationService)]
    public class RegistrationService : SoapHttpClientProtocol {

        [SoapDocumentMethod(Namespaces.ServiceRegistrationService + "/RegisterService", RequestNamespace=Namespaces.ServiceRegistrationService, ResponseNamespace=Namespaces.ServiceRegistrationService, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void RegisterService(string token, Guid type, Guid instance, string name, string uri) {
            this.Invoke("RegisterService", new object[] { token, type, instance, name, uri });
        }
    }
}

#pragma warning restore 1591
