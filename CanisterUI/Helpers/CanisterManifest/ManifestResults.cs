namespace CanisterUI.Helpers.CanisterManifest
{
    /// <summary>
    /// Represents the result of a compatibility check for a dependency.
    /// </summary>
    public enum CheckResultType
    {
        /// <summary>
        /// The installed dependency is compatible and up to date.
        /// </summary>
        Ok,
        /// <summary>
        /// The dependency is missing.
        /// </summary>
        Missing,
        /// <summary>
        /// An upgrade is required for compatibility.
        /// </summary>
        UpgradeRequired,
        /// <summary>
        /// A downgrade is required for compatibility.
        /// </summary>
        DowngradeRequired,
        /// <summary>
        /// The version is blacklisted and cannot be used.
        /// </summary>
        Blacklisted,
        /// <summary>
        /// The dependency is not configured for this environment.
        /// </summary>
        NotConfigured,
        /// <summary>
        /// An update is available, but not required.
        /// </summary>
        UpdateAvailable
    }

    /// <summary>
    /// Represents the result of checking a dependency's installation and compatibility.
    /// </summary>
    public class DependencyCheckResult
    {
        /// <summary>
        /// Creates a new dependency check result.
        /// </summary>
        public DependencyCheckResult(
            string name,
            CheckResultType result,
            string? installedVersion,
            string? targetVersion,
            string? downloadUrl,
            string? helpText)
        {
            Name = name;
            Result = result;
            InstalledVersion = installedVersion;
            TargetVersion = targetVersion;
            DownloadUrl = downloadUrl;
            HelpText = helpText;
        }

        /// <summary>
        /// The result of the compatibility check (status).
        /// </summary>
        public CheckResultType Result { get; set; }
        /// <summary>
        /// The installed version found on the system, if any.
        /// </summary>
        public string? InstalledVersion { get; set; }
        /// <summary>
        /// The target/required version, if applicable.
        /// </summary>
        public string? TargetVersion { get; set; }
        /// <summary>
        /// The download URL for the dependency, if applicable.
        /// </summary>
        public string? DownloadUrl { get; set; }
        /// <summary>
        /// The display name for this dependency (e.g., "LTFS", "Visual C++").
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Optional help or explanation text for this result.
        /// </summary>
        public string? HelpText { get; set; }
    }

    /// <summary>
    /// Aggregates the results for a full environment compatibility check,
    /// including LTFS and Visual C++ dependencies.
    /// </summary>
    public class EnvironmentCheckReport
    {
        /// <summary>
        /// The result of checking the installed LTFS version.
        /// </summary>
        public DependencyCheckResult LtfsResult { get; set; } = null!;
        /// <summary>
        /// The result of checking the installed Visual C++ Redistributable(s).
        /// </summary>
        public DependencyCheckResult VisualCppResult { get; set; } = null!;

        /// <summary>
        /// Indicates whether both checks are satisfied or only an optional update is available.
        /// </summary>
        public bool IsAllOk =>
            (LtfsResult.Result == CheckResultType.Ok || LtfsResult.Result == CheckResultType.UpdateAvailable) &&
            (VisualCppResult.Result == CheckResultType.Ok || VisualCppResult.Result == CheckResultType.UpdateAvailable);
    }
}
