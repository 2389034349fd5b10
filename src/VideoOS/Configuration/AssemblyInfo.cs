using System;
using System.Linq;

namespace VideoOS.Configuration
{
    // Note1: Product version info found in ProductInfo.tt
    // Note2: Visual Studio Solution/Assembly version info found in AssemblyInfo.tt

    /// <summary>
    /// This file has been generated from a T4 template. Manual changes will be lost.
    /// Vesion 2012.825
    /// Assembly info:<P>
    /// Version 1.0.0.0, Configuration: Release<P>
    /// </summary>
    abstract class AssemblyInfo
    {
        // Versioning system: Major.Minor.Build.Revision
        #region Generated Assembly Version Info

        // The major version of built assembly"
        public const string MajorVersion = "1";

        // The minor version of built assembly
        public const string MinorVersion = "0";

        // The build number of built assembly
        public const string BuildNumber = "0";

        // The revision of built assembly
        public const string Revision = "0";

        // The product's service name's prefix
        public const string LPRServerServicePrefix = "Server";

        // The version of built assembly
        public const string Version = "1.0.0.0";		// MajorVersion.MinorVersion.BuildNumber.Revision;

        // The file version of built assembly
        public const string FileVersion = "1.0.0.0";

        // The description of built assembly. Used in .rc file for install/uninstall bundles
        public const string Description = "Application Component";

        // The comments of built assembly
        public const string Comments = "";

        // The configuration, e.g. "Release" or "Debug"
        public const string Configuration = "Release";

        // The full description of built assembly.. Used in .rc file for install/uninstall bundles
        public const string FullDescription = "Application Component";

        #endregion // Generated Assembly Version Info

        protected AssemblyInfo()
        {
        }
    }
}
