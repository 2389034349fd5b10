using System;
using System.Linq;

namespace VideoOS.Configuration
{
    // Note1: Product version info found in ProductInfo.tt
    // Note2: Visual Studio Solution/Assembly version info found in AssemblyInfo.tt

    /// <summary>
    /// This file has been generated from a T4 template. Manual changes will be lost.
    /// Vesion 2012.700
    /// Assembly info:<P>
    /// Version 1.0.0.0, Configuration: Release<P>
    /// </summary>
    abstract class ProductInfo
    {
        #region Generated Product Directory Structure Constants

        // Label explaining purpose of directory constant
        public const string Company = "Calbevia Systems A/S";
        public const string Product = "Common Components";
        public const string Copyright = "Copyright © Calbevia Systems A/S. All rights reserved";
        public const string Trademark = "";
        public const string ShortCompanyName = "Calbevia";
        public const string ShortProductName = "XProtect LPR";
        public const string LongProductName = "XProtect License Plate Recognition";
        public const string Major = "1";
        public const string Minor = "0";
        public const string Build = "428";
        public const string BuildDate = "31-01-2013 12:49:57";
        /// <summary>
        /// Parsed as an integer by AboutBox.Init and shown as a letter when it is at most 26, so
        /// "1" is displayed as "a".
        /// </summary>
        public const string Revision = "1";
        /// <summary>
        /// Must equal Major.Minor.Build.Revision. AboutBox builds its own text from the separate
        /// parts and does not read this value.
        /// </summary>
        public const string ProductVersion = "1.0.428.1";

        #endregion // Generated Product Directory Structure Constants

        /// <summary>
        /// The abstract type only holds constants, so the protected constructor keeps it from being
        /// created directly.
        /// </summary>
        protected ProductInfo()
        {
        }
     }
}
