using System;

namespace VideoOS.LPR.Common
{
    /// <summary>
    /// Fixed ids shared by the LPR server, its plug-in configuration and the tray controller.
    /// </summary>
    public static class Constants
    {
        /// <summary>The LPR plug-in's id in the surveillance system.</summary>
        public static readonly Guid LPRPluginDefId = new Guid("4a3c1e2d-7b5f-4c8e-9d21-0f6a5b3c2e11");

        /// <summary>Item kind of an LPR server.</summary>
        public static readonly Guid LPRServerKind = new Guid("4a3c1e2d-7b5f-4c8e-9d21-0f6a5b3c2e12");

        /// <summary>Item kind of an LPR camera (video source) configured on an LPR server.</summary>
        public static readonly Guid LPRVideoSourceKind = new Guid("4a3c1e2d-7b5f-4c8e-9d21-0f6a5b3c2e13");

        /// <summary>The management server id the tray controller polls the status with.</summary>
        public static readonly Guid LPRTrayControllerId = new Guid("4a3c1e2d-7b5f-4c8e-9d21-0f6a5b3c2e14");
    }
}
