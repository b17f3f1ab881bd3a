using Microsoft.Win32;
using System.Runtime.Versioning;

namespace FenleNex.Win.Canister.Utilities.RegistryAccess
{
    /// <summary>
    /// Reads values of the local machine's registry (64-bit view, then the 32-bit one).
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class RegistryUtility
    {
        private const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Returns the string value <paramref name="valueName"/> of the HKLM sub key
        /// <paramref name="subKeyPath"/>, or null when the key or value is missing.
        /// </summary>
        public static string GetValueStringFromSubKey(string subKeyPath, string valueName)
        {
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                using var subKey = baseKey.OpenSubKey(subKeyPath);
                if (subKey?.GetValue(valueName) is { } value)
                {
                    return value.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// True when a program whose uninstall entry has the display name
        /// <paramref name="displayName"/> is installed.
        /// </summary>
        public static bool IsInstalled(string displayName)
        {
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                using var uninstallKey = baseKey.OpenSubKey(UNINSTALL_KEY);
                if (uninstallKey == null)
                {
                    continue;
                }

                foreach (var name in uninstallKey.GetSubKeyNames())
                {
                    using var entry = uninstallKey.OpenSubKey(name);
                    if (string.Equals(entry?.GetValue("DisplayName") as string, displayName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
