/*
 * Lists the available country modules by finding files in the current working directory that match
 * the module prefix and suffix, then stripping both from each name. It returns an empty list when
 * no files match.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace VideoOS.LPR.Server.VideoSources.Engine
{
    internal abstract class EngineInfo
    {
        #region Private properties

        private static string CountryModuleFilenamePrefix = "intrada_cm_";
        private static string CountryModuleFilenamePostfix = ".dll";

        #endregion


        #region Internal methods

        internal static List<string> GetCountryModules()
        {
            var countries = new List<string>();
            var engineCountryModuleNames = Directory.GetFiles(Environment.CurrentDirectory, CountryModuleFilenamePrefix + "*" + CountryModuleFilenamePostfix);
            foreach (var modulePath in engineCountryModuleNames)
            {
                // LastIndexOf skips earlier matches of the prefix in the directory path. For
                // example, "...\intrada_cm_xx.dll" becomes "xx.dll", and the suffix is removed
                // next to give "xx".
                var countryName = modulePath.Substring(modulePath.LastIndexOf(CountryModuleFilenamePrefix, StringComparison.Ordinal) + CountryModuleFilenamePrefix.Length);
                countryName = countryName.Substring(0, countryName.Length - CountryModuleFilenamePostfix.Length);
                countries.Add(countryName);
            }

            return countries;
        }
        #endregion
    }
}
