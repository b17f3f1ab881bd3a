/*
 * Reports on the installed IBM LTFS. Like the rest of Canister it goes by the LtfsPath setting:
 * LTFS counts as installed when that names its folder, and its version is the product version of
 * the LtfsCmdDrives tool in that folder.
 */
using System.Diagnostics;
using System.IO;
using FenleNex.Win.SharedDependencies.Utilities.Settings;

namespace FenleNex.Win.Canister.Utilities.RegistryAccess
{
    public static class LtfsHelper
    {
        private const string LtfsPathKey = "LtfsPath";
        private const string LtfsCmdDrivesExe = "LtfsCmdDrives.exe";

        public static bool IsInstalled()
        {
            return !string.IsNullOrEmpty(RegistrySettings.Instance.GetValue<string>(LtfsPathKey));
        }

        /// <summary>
        /// "IBM LTFS" and its version if that can be read, or null when LTFS is not installed.
        /// </summary>
        public static string GetDisplayName()
        {
            if (!IsInstalled())
            {
                return null;
            }

            var version = GetVersion();
            return string.IsNullOrEmpty(version) ? "IBM LTFS" : $"IBM LTFS {version}";
        }

        /// <summary>
        /// The LTFS version, "unknown" if it cannot be read, or "not installed".
        /// </summary>
        public static string GetSentryVersionTag()
        {
            if (!IsInstalled())
            {
                return "not installed";
            }

            var version = GetVersion();
            return string.IsNullOrEmpty(version) ? "unknown" : version;
        }

        private static string GetVersion()
        {
            var tool = Path.Combine(RegistrySettings.Instance.GetValue<string>(LtfsPathKey), LtfsCmdDrivesExe);
            return File.Exists(tool) ? FileVersionInfo.GetVersionInfo(tool).ProductVersion : null;
        }
    }
}
