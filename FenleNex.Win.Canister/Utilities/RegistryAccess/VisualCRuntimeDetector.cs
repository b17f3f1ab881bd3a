using System.Runtime.Versioning;

namespace FenleNex.Win.Canister.Utilities.RegistryAccess
{
    /// <summary>
    /// Finds the installed Visual C++ redistributables (x64) that IBM LTFS needs: 2010 and
    /// 2015 or later (2015 to 2022 share one runtime), from the keys their installers write.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class VisualCRuntimeDetector
    {
        private const string VC2010_KEY = @"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x64";
        private const string VC2015_PLUS_KEY = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";

        public static VisualCRuntimeStatus Detect()
        {
            return new VisualCRuntimeStatus
            {
                Vc2010 = Read(VC2010_KEY),
                Vc2015Plus = Read(VC2015_PLUS_KEY),
            };
        }

        /// <summary>
        /// Reads one runtime's key: "Installed" is 1 when present, "Version" reads like "v14.38.33130.00".
        /// </summary>
        private static VisualCRuntime Read(string key)
        {
            if (RegistryUtility.GetValueStringFromSubKey(key, "Installed") != "1")
            {
                return null;
            }

            Version.TryParse(RegistryUtility.GetValueStringFromSubKey(key, "Version")?.TrimStart('v', 'V'), out var version);
            return new VisualCRuntime { Version = version };
        }
    }

    public class VisualCRuntimeStatus
    {
        public VisualCRuntime Vc2010 { get; init; }

        public VisualCRuntime Vc2015Plus { get; init; }

        public bool HasVc2010 => Vc2010 != null;

        public bool HasVc2015OrLater => Vc2015Plus != null;
    }

    public class VisualCRuntime
    {
        /// <summary>
        /// Null when the installer wrote no readable version.
        /// </summary>
        public Version Version { get; init; }
    }
}
