namespace FenleNex.Win.Canister.Utilities.Resources
{
    /// <summary>
    /// Addresses of the files that Canister reads from the vendor's server at start.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The dependency manifest (LTFS and Visual C++ versions per Canister version); a copy is
        /// embedded in the program as the fallback.
        /// </summary>
        public const string DEPENDENCY_MANIFEST_URL = "https://downloads.example/external/canister/dependencies_manifest_win.json";

        /// <summary>
        /// The latest firmware versions per drive vendor, generation and height.
        /// </summary>
        public const string FIRMWARE_UPDATES_URL = "https://downloads.example/external/canister/firmware_updates.json";
    }
}
