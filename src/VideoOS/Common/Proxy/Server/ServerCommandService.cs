/*
 * Calls two operations of the management server's server command service over SOAP. QueryChanges
 * sends a token and a time and gets an array of Change. QueryRecorderInfo sends a token and a
 * recorder Guid and gets one RecorderInfo. Both pass the token first and cast the first element of
 * Invoke's result array to the declared return type. Change, ChangeType and RecorderInfo are the
 * XML shapes of those answers in the service's namespace.
 */
#pragma warning disable 1591

namespace VideoOS.Common.Proxy.Server {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using VideoOS.Web.Services;

    /// <summary>
    /// Client of the management server's server command service: the two operations the recording
    /// server failover monitor calls.
    /// </summary>
    [WebServiceBinding(Name="ServerCommandServiceSoap", Namespace=Namespaces.ServerCommandService)]
    public class ServerCommandService : SoapHttpClientProtocol {

        [SoapDocumentMethod(Namespaces.ServerCommandService + "/QueryChanges", RequestNamespace=Namespaces.ServerCommandService, ResponseNamespace=Namespaces.ServerCommandService, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Change[] QueryChanges(string token, DateTime time) {
            object[] results = this.Invoke("QueryChanges", new object[] { token, time });
            // With a wrapped response, the return value is the only element of the result array,
            // so results[0] is it.
            return ((Change[])(results[0]));
        }

        [SoapDocumentMethod(Namespaces.ServerCommandService + "/QueryRecorderInfo", RequestNamespace=Namespaces.ServerCommandService, ResponseNamespace=Namespaces.ServerCommandService, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public RecorderInfo QueryRecorderInfo(string token, Guid recorderId) {
            object[] results = this.Invoke("QueryRecorderInfo", new object[] { token, recorderId });
            return ((RecorderInfo)(results[0]));
        }
    }

    /// <summary>
    /// XmlSerializer maps each public property to a child element of the same name in this
    /// namespace.
    /// </summary>
    [XmlType(Namespace=Namespaces.ServerCommandService)]
    public class Change {
        public string Id { get; set; }
        public ChangeType ChangeType { get; set; }
    }

    [XmlType(Namespace=Namespaces.ServerCommandService)]
    public class ChangeType {
        public bool Recorder { get; set; }
    }

    [XmlType(Namespace=Namespaces.ServerCommandService)]
    public class RecorderInfo {
        /// <summary>
        /// An element missing from the answer leaves its property at the default: Guid.Empty, null
        /// or DateTime.MinValue.
        /// </summary>
        public Guid RecorderId { get; set; }
        public string WebServerUri { get; set; }
        public DateTime LastModified { get; set; }
    }
}

#pragma warning restore 1591
