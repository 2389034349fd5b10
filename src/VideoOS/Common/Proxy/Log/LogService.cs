/*
 * Sends one entry to the management server's log service as a wrapped document/literal SOAP call.
 * WriteEntry returns nothing.
 */
#pragma warning disable 1591

namespace VideoOS.Common.Proxy.Log {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using VideoOS.Web.Services;

    /// <summary>
    /// Client of the management server's log service: writes one entry to the system log.
    /// </summary>
    [WebServiceBinding(Name="LogServiceSoap", Namespace=Namespaces.LogService)]
    public class LogService : SoapHttpClientProtocol {

        [SoapDocumentMethod(Namespaces.LogService + "/WriteEntry", RequestNamespace=Namespaces.LogService, ResponseNamespace=Namespaces.LogService, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void WriteEntry(string token, string source, string severity, string message) {
            // Invoke finds the operation by name and serializes the array by position, so the
            // order must match the method's parameters. A SOAP fault comes back as an exception
            // from Invoke.
            this.Invoke("WriteEntry", new object[] { token, source, severity, message });
        }
    }
}

#pragma warning restore 1591
