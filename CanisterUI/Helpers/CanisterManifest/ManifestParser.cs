// Contains model classes for representing environment manifest files and rules.

using System;
using System.Collections.Generic;

namespace CanisterUI.Helpers.CanisterManifest
{
    /// <summary>
    /// Represents the top-level manifest structure, containing manifest version,
    /// LTFS versions, and application rule mappings.
    /// </summary>
    public class Manifest
    {
        /// <summary>
        /// Gets or sets the version of the manifest format itself.
        /// </summary>
        public int Manifest_Version { get; set; }
        /// <summary>
        /// Gets or sets the dictionary of supported LTFS versions, keyed by version string.
        /// </summary>
        public Dictionary<string, LtfsVersion> Ltfs_Versions { get; set; } = new();
        /// <summary>
        /// Gets or sets the dictionary of application version rules, keyed by app version string.
        /// </summary>
        public Dictionary<string, AppRule> Apps { get; set; } = new();
    }

    /// <summary>
    /// Represents a specific LTFS version entry, including download URL and requirements.
    /// </summary>
    public class LtfsVersion
    {
        /// <summary>
        /// Gets or sets the URL to download this LTFS version.
        /// </summary>
        public string? Url { get; set; }
        /// <summary>
        /// Gets or sets the dependency requirements for this LTFS version.
        /// </summary>
        public Dependency? Requires { get; set; }
    }

    /// <summary>
    /// Represents dependencies required by a specific LTFS version.
    /// </summary>
    public class Dependency
    {
        /// <summary>
        /// Gets or sets the Visual C++ Redistributable requirements for this LTFS version.
        /// </summary>
        public VisualCpp? Visual_Cpp { get; set; }
    }

    /// <summary>
    /// Represents a specific Visual C++ toolset version requirement and its download URL.
    /// </summary>
    public class VisualCpp
    {
        /// <summary>
        /// Gets or sets the required version of the Visual C++ 2015–2022 Redistributable.
        /// </summary>
        public string? Version { get; set; }
        /// <summary>
        /// Gets or sets the download URL for this Visual C++ version.
        /// </summary>
        public string? Url { get; set; }
    }

    /// <summary>
    /// Maps an application version to its corresponding LTFS compatibility rules.
    /// </summary>
    public class AppRule
    {
        /// <summary>
        /// Gets or sets the LTFS compatibility rule for this application version.
        /// </summary>
        public LtfsRule? Ltfs { get; set; }
    }

    /// <summary>
    /// Defines the compatibility matrix for an application version, including LTFS version range.
    /// </summary>
    public class LtfsRule
    {
        /// <summary>
        /// Gets or sets the lowest supported LTFS version for this app version.
        /// </summary>
        public string Minimum_Version { get; set; } = null!;
        /// <summary>
        /// Gets or sets the highest supported LTFS version for this app version.
        /// </summary>
        public string Maximum_Version { get; set; } = null!;
        /// <summary>
        /// Gets or sets any LTFS versions that are explicitly not supported for this app version.
        /// </summary>
        public List<string>? Excluded_Versions { get; set; }
    }
}
