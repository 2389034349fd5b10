using System;
using System.Configuration;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace VideoOS.LPR.Common.WCF
{
    /// <summary>
    /// Settings of the LPR server's web service, shared by the server and its clients.
    /// </summary>
    public static class WebServiceSettings
    {
        public const string Namespace = "http://videoos.net/2/LPRServerCommand";

        private const int DefaultServerWebServicePort = 22334;

        /// <summary>Calls served at once.</summary>
        public const int ConcurrentConnections = 100;

        private const int MaxItemsInObjectGraph = int.MaxValue;

        /// <summary>The port from the LPRWebServicePort app setting, 22334 when it is missing or not a number.</summary>
        public static int ServerWebServicePort
        {
            get
            {
                int port;
                return int.TryParse(ConfigurationManager.AppSettings["LPRWebServicePort"], out port) ? port : DefaultServerWebServicePort;
            }
        }

        /// <summary>The binding of the server and its clients; long polls need the long timeouts.</summary>
        public static BasicHttpBinding CreateServerHttpBinding()
        {
            return new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(5),
                ReceiveTimeout = TimeSpan.FromMinutes(5)
            };
        }

        public static void SetMaxItemsInObjectGraph(ServiceEndpointCollection endpoints)
        {
            foreach (ServiceEndpoint endpoint in endpoints)
            {
                SetMaxItemsInObjectGraph(endpoint);
            }
        }

        internal static void SetMaxItemsInObjectGraph(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                var behavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (behavior != null)
                {
                    behavior.MaxItemsInObjectGraph = MaxItemsInObjectGraph;
                }
            }
        }
    }

    public enum ErrorCode
    {
        NotConnectedToRecordingServer,
        InvalidParameters
    }

    /// <summary>
    /// The fault the server's operations throw.
    /// </summary>
    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class ServiceFault
    {
        public ServiceFault(ErrorCode errorCode, string message)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        [DataMember] public ErrorCode ErrorCode { get; set; }
        [DataMember] public string Message { get; set; }
    }
}
