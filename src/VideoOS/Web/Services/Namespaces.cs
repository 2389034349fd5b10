/*
 * Holds the XML namespace URIs of the server and recorder web services as compile-time constants.
 */
namespace VideoOS.Web.Services {
    
    /// <summary>
    /// A static class with name space definitions
    /// </summary>
    public static class Namespaces
    {
        /// <summary>
        /// Matches the namespace on the generated server command types, such as MediaDeviceType.
        /// </summary>
        public const string ServerCommandService = "http://videoos.net/2/XProtectCSServerCommand";
        
        public const string RecorderCommandService = "http://videoos.net/2/XProtectCSRecorderCommand";
        
        public const string RecorderStatusService = "http://videoos.net/2/XProtectCSRecorderStatus";
        
        /// <summary>
        /// A separate namespace from RecorderStatusService; the two strings differ only by the
        /// trailing 2.
        /// </summary>
        public const string RecorderStatusService2 = "http://videoos.net/2/XProtectCSRecorderStatus2";
        
        public const string ServiceRegistrationService = "http://videoos.net/2/XProtectCSServiceRegistration";
        
        public const string LogService = "http://videoos.net/2/XProtectLogService";
        
        public const string AuthorizationService = "http://videoos.net/2/XProtectCSAuthorization";
    }
}
