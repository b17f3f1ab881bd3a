namespace FenleNex.Win.Canister.Utilities
{
    /// <summary>
    /// Names of the settings values that Canister reads and writes.
    /// </summary>
    public static class RegistryKeys
    {
        public const string AlternativeCatalogLocation = "AlternativeCatalogLocation";
        public const string AlternativeTransferLogsLocation = "AlternativeTransferLogsLocation";
        public const string TapeSettleTimeoutSeconds = "TapeSettleTimeoutSeconds";
        public const string BuildVersion = "BuildVersion";
        public const string CanisterMode = "CanisterMode";
        public const string DemoMode = "DemoMode";
    }
}
