/*
 * Decides whether the installed LTFS and Visual C++ Redistributable versions meet a JSON manifest
 * for a given application version. CheckEnvironmentWithJson deserializes the manifest and looks up
 * the app's rule by exact or wildcard version key. It then checks LTFS against that rule's
 * minimum, maximum and excluded versions. Last, it checks Visual C++ against the requirement
 * stored for the LTFS version the first check settled on. The LTFS check has to run first, because
 * its Result, InstalledVersion and TargetVersion choose which Ltfs_Versions entry the Visual C++
 * check reads. The methods share only the logger, and the entry point turns any exception into a
 * pair of NotConfigured results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Reflection;
using log4net;

namespace CanisterUI.Helpers.CanisterManifest
{
    /// <summary>
    /// Provides methods for checking environment dependencies and compatibility
    /// using a manifest file.
    /// </summary>
    public static class ManifestChecker
    {
        /// <summary>
        /// A single logger named after the declaring type, shared by every method in this static
        /// class; it is used only for diagnostics and never changes a result.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// Performs a full environment check using a manifest JSON string.
        /// </summary>
        /// <param name="manifestJson">The manifest JSON as a string.</param>
        /// <param name="appVersion">The current application version.</param>
        /// <param name="hasLtfs">Whether LTFS is installed.</param>
        /// <param name="installedLtfs">The installed LTFS version, if any.</param>
        /// <param name="hasVc">Whether any Visual C++ Redistributable is installed.</param>
        /// <param name="installedVcVersions">All installed Visual C++ Redistributable versions.</param>
        /// <returns>An <see cref="EnvironmentCheckReport"/> describing the results for LTFS and Visual C++.</returns>
        public static EnvironmentCheckReport CheckEnvironmentWithJson(
            string manifestJson,
            string appVersion,
            bool hasLtfs,
            Version? installedLtfs,
            bool hasVc,
            IEnumerable<Version>? installedVcVersions)
        {
            Logger.Info($"CPC: Starting environment check for app version: {appVersion}");
            Logger.Debug($"CPC: Input parameters - LTFS installed: {hasLtfs}, LTFS version: {installedLtfs}, VC++ installed: {hasVc}");
            
            var vcVersionsList = installedVcVersions?.ToList() ?? new List<Version>();
            if (vcVersionsList.Any())
            {
                Logger.Debug($"CPC: Installed VC++ versions: {string.Join(", ", vcVersionsList)}");
            }
            else
            {
                Logger.Debug("CPC: No VC++ versions detected");
            }
            
            // Anything thrown while loading or checking is caught below. That includes an empty or
            // malformed manifest and min, max or excluded LTFS version strings that Version cannot
            // parse. The caller gets a report in either case.
            try
            {
                Logger.Debug("CPC: Loading manifest from JSON");
                var manifest = LoadManifestFromJson(manifestJson);
                
                Logger.Debug("CPC: Getting app rule for version");
                // A null rule is only logged here and the flow goes on. CheckLtfs then returns
                // NotConfigured for LTFS, which leaves the Visual C++ check without a target LTFS
                // version.
                var appRule = GetAppRule(manifest, appVersion);
                if (appRule == null)
                {
                    Logger.Warn($"CPC: No app rule found for version {appVersion}");
                }
                else
                {
                    Logger.Info($"CPC: Found app rule for version {appVersion}");
                    if (appRule.Ltfs != null)
                    {
                        Logger.Debug($"CPC: LTFS requirements - Min: {appRule.Ltfs.Minimum_Version}, Max: {appRule.Ltfs.Maximum_Version}");
                        if (appRule.Ltfs.Excluded_Versions?.Any() == true)
                        {
                            Logger.Debug($"CPC: Excluded LTFS versions: {string.Join(", ", appRule.Ltfs.Excluded_Versions)}");
                        }
                    }
                }

                Logger.Debug("CPC: Checking LTFS dependencies");
                // LTFS is checked before Visual C++ because CheckVisualCpp reads ltfsResult to
                // pick the LTFS manifest entry whose Visual C++ requirement applies.
                var ltfsResult = CheckLtfs(manifest, appRule, hasLtfs, installedLtfs);
                Logger.Info($"CPC: LTFS check result: {ltfsResult.Result} (Installed: {ltfsResult.InstalledVersion}, Target: {ltfsResult.TargetVersion})");

                Logger.Debug("CPC: Checking Visual C++ dependencies");
                // When ltfsResult is NotConfigured, its TargetVersion is null, so this check also
                // comes back NotConfigured.
                var vcResult = CheckVisualCpp(manifest, ltfsResult, hasVc, installedVcVersions);
                Logger.Info($"CPC: VC++ check result: {vcResult.Result} (Installed: {vcResult.InstalledVersion}, Target: {vcResult.TargetVersion})");

                var report = new EnvironmentCheckReport
                {
                    LtfsResult = ltfsResult,
                    VisualCppResult = vcResult
                };
                
                // IsAllOk is true only when each result is Ok or UpdateAvailable. A Missing,
                // UpgradeRequired, DowngradeRequired, Blacklisted or NotConfigured result in
                // either makes it false.
                Logger.Info($"CPC: Environment check complete - All OK: {report.IsAllOk}");
                return report;
            }
            catch (Exception ex)
            {
                // Both results become NotConfigured, so IsAllOk is false, but the detected
                // versions are still reported. For Visual C++ that is the highest entry in the
                // list, and the exception message goes into HelpText.
                Logger.Error($"CPC: Environment check failed with exception: {ex.Message}", ex);
                return new EnvironmentCheckReport
                {
                    LtfsResult = new DependencyCheckResult(
                        name: "LTFS",
                        result: CheckResultType.NotConfigured,
                        installedVersion: installedLtfs?.ToString(),
                        targetVersion: null,
                        downloadUrl: null,
                        helpText: $"Manifest check failed: {ex.Message}"),
                    VisualCppResult = new DependencyCheckResult(
                        name: "Visual C++",
                        result: CheckResultType.NotConfigured,
                        installedVersion: vcVersionsList.Any() ? vcVersionsList.Max()?.ToString() : null,
                        targetVersion: null,
                        downloadUrl: null,
                        helpText: $"Manifest check failed: {ex.Message}"),
                };
            }
        }

        /// <summary>
        /// Loads a manifest from a JSON string.
        /// </summary>
        public static Manifest LoadManifestFromJson(string json)
        {
            Logger.Debug("CPC: Deserializing manifest JSON");
            
            // Null and empty input are rejected here. Whitespace or malformed text gets past this
            // test and makes the deserializer throw a JsonException instead.
            if (string.IsNullOrEmpty(json))
            {
                Logger.Error("CPC: Manifest JSON is empty");
                throw new InvalidOperationException("Manifest JSON is empty");
            }
            
            Logger.Debug($"CPC: Manifest JSON length: {json.Length} characters");
            
            // No naming policy is set, so JSON keys must match the property names with their
            // underscores, such as "ltfs_versions" or "minimum_version"; only letter case is
            // ignored.
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };
            
            // Deserialize returns null when the whole document is the JSON literal null, which is
            // handled below; other invalid JSON throws before this point.
            var manifest = JsonSerializer.Deserialize<Manifest>(json, options);
            if (manifest == null)
            {
                Logger.Error("CPC: Failed to deserialize manifest - result is null");
                throw new InvalidOperationException("Failed to deserialize manifest");
            }
            
            // An explicit null for either dictionary in the JSON overrides the property
            // initializers. Replacing it with an empty dictionary keeps the later ContainsKey and
            // indexer calls from hitting a null.
            manifest.Ltfs_Versions ??= new Dictionary<string, LtfsVersion>();
            manifest.Apps ??= new Dictionary<string, AppRule>();
            
            Logger.Debug($"CPC: Manifest loaded - LTFS versions: {manifest.Ltfs_Versions.Count}, App rules: {manifest.Apps.Count}");
            Logger.Debug($"CPC: Available LTFS versions: {string.Join(", ", manifest.Ltfs_Versions.Keys)}");
            Logger.Debug($"CPC: Available app versions: {string.Join(", ", manifest.Apps.Keys)}");
            
            return manifest;
        }

        /// <summary>
        /// Retrieves the <see cref="AppRule"/> for the specified application version,
        /// supporting exact and wildcard (e.g., 1.2.*) matches.
        /// </summary>
        public static AppRule? GetAppRule(Manifest manifest, string appVersion)
        {
            Logger.Debug($"CPC: Looking for app rule for version: {appVersion}");
            
            // A null manifest or an empty version means no rule, not an exception. The caller
            // treats that the same as an unmatched version.
            if (manifest?.Apps == null || string.IsNullOrEmpty(appVersion))
            {
                Logger.Warn("CPC: Manifest apps is null or app version is empty");
                return null;
            }
            
            // An exact key such as "1.2.3" always wins over any wildcard key.
            if (manifest.Apps.ContainsKey(appVersion))
            {
                Logger.Debug($"CPC: Found exact match for app version: {appVersion}");
                return manifest.Apps[appVersion];
            }

            Logger.Debug("CPC: No exact match found, trying wildcard patterns");
            // Wildcards are tried from longest to shortest prefix, so the most specific pattern
            // wins. For "1.2.3" the keys tried are "1.2.3.*", then "1.2.*", then "1.*". Keys are
            // compared as exact, case-sensitive strings.
            var parts = appVersion.Split('.');
            for (int i = parts.Length; i > 0; i--)
            {
                var pattern = string.Join('.', parts.Take(i)) + ".*";
                Logger.Debug($"CPC: Trying wildcard pattern: {pattern}");
                if (manifest.Apps.ContainsKey(pattern))
                {
                    Logger.Debug($"CPC: Found wildcard match for pattern: {pattern}");
                    return manifest.Apps[pattern];
                }
            }
            
            Logger.Warn($"CPC: No app rule found for version {appVersion} (including wildcards)");
            return null;
        }

        /// <summary>
        /// Determines the compatibility status of the installed LTFS version (or lack thereof),
        /// suggesting an action (OK, upgrade, downgrade, or blacklisted) as appropriate.
        /// </summary>
        public static DependencyCheckResult CheckLtfs(Manifest manifest, AppRule? appRule, bool isInstalled, Version? installedVersion)
        {
            Logger.Debug($"CPC: Checking LTFS - Installed: {isInstalled}, Version: {installedVersion}");
            
            // Without an LTFS rule there is no range to test, so the installed version is only
            // echoed back and no target or URL is given.
            if (appRule?.Ltfs == null)
            {
                Logger.Warn("CPC: No LTFS rule found in app rule");
                return new DependencyCheckResult(
                    name: "LTFS",
                    result: CheckResultType.NotConfigured,
                    installedVersion: installedVersion?.ToString(),
                    targetVersion: null,
                    downloadUrl: null,
                    helpText: null);
            }

            // new Version throws on null, on text it cannot parse and on a single component such
            // as "2". The exception reaches CheckEnvironmentWithJson's catch. Version counts a
            // missing component as lower than zero, so installed 2.4.0 compares as above a maximum
            // of "2.4".
            var minVersion = new Version(appRule.Ltfs.Minimum_Version);
            var maxVersion = new Version(appRule.Ltfs.Maximum_Version);
            // Every excluded entry is parsed up front, so a single malformed entry throws even if
            // the installed version would never be compared with it.
            var excluded = appRule.Ltfs.Excluded_Versions?.Select(v => new Version(v)).ToList() ?? new List<Version>();

            Logger.Debug($"CPC: LTFS version requirements - Min: {minVersion}, Max: {maxVersion}");
            if (excluded.Any())
            {
                Logger.Debug($"CPC: Excluded LTFS versions: {string.Join(", ", excluded)}");
            }

            // When LTFS is missing, the maximum allowed version is offered as the target. Its URL
            // is looked up under Version.ToString(), so a Maximum_Version of "2.04" looks for the
            // key "2.4".
            if (!isInstalled || installedVersion == null)
            {
                Logger.Info("CPC: LTFS not installed or version not detected");
                var downloadUrl = manifest.Ltfs_Versions.ContainsKey(maxVersion.ToString()) ? 
                    manifest.Ltfs_Versions[maxVersion.ToString()].Url : null;
                Logger.Debug($"CPC: Download URL for max version ({maxVersion}): {downloadUrl ?? "Not available"}");
                
                return new DependencyCheckResult(
                    name: "LTFS",
                    result: CheckResultType.Missing,
                    installedVersion: null,
                    targetVersion: maxVersion.ToString(),
                    downloadUrl: downloadUrl,
                    helpText: null);
            }

            Logger.Debug($"CPC: Checking installed LTFS version {installedVersion} against requirements");

            // The exclusion test comes before the range tests, so an excluded version inside the
            // allowed range still reports Blacklisted. Contains uses Version equality over all
            // four components.
            if (excluded.Contains(installedVersion))
            {
                Logger.Warn($"CPC: Installed LTFS version {installedVersion} is blacklisted");
                var downloadUrl = manifest.Ltfs_Versions.ContainsKey(maxVersion.ToString()) ? 
                    manifest.Ltfs_Versions[maxVersion.ToString()].Url : null;
                return new DependencyCheckResult(
                    name: "LTFS",
                    result: CheckResultType.Blacklisted,
                    installedVersion: installedVersion.ToString(),
                    targetVersion: maxVersion.ToString(),
                    downloadUrl: downloadUrl,
                    helpText: null);
            }

            // With a minimum of 2.2 and a maximum of 2.4, installed 2.1 stops here as
            // UpgradeRequired with target 2.4.
            if (installedVersion < minVersion)
            {
                Logger.Info($"CPC: LTFS version {installedVersion} is below minimum requirement {minVersion}");
                var downloadUrl = manifest.Ltfs_Versions.ContainsKey(maxVersion.ToString()) ? 
                    manifest.Ltfs_Versions[maxVersion.ToString()].Url : null;
                return new DependencyCheckResult(
                    name: "LTFS",
                    result: CheckResultType.UpgradeRequired,
                    installedVersion: installedVersion.ToString(),
                    targetVersion: maxVersion.ToString(),
                    downloadUrl: downloadUrl,
                    helpText: null);
            }

            // With the same range, installed 2.5 becomes DowngradeRequired. The target stays the
            // maximum, not the highest version below it.
            if (installedVersion > maxVersion)
            {
                Logger.Info($"CPC: LTFS version {installedVersion} is above maximum supported version {maxVersion}");
                var downloadUrl = manifest.Ltfs_Versions.ContainsKey(maxVersion.ToString()) ? 
                    manifest.Ltfs_Versions[maxVersion.ToString()].Url : null;
                return new DependencyCheckResult(
                    name: "LTFS",
                    result: CheckResultType.DowngradeRequired,
                    installedVersion: installedVersion.ToString(),
                    targetVersion: maxVersion.ToString(),
                    downloadUrl: downloadUrl,
                    helpText: null);
            }

            // Reaching this point means minimum <= installed <= maximum. Installed 2.3 is in range
            // but below 2.4, so it reports UpdateAvailable, which IsAllOk still accepts.
            if (installedVersion < maxVersion)
            {
                Logger.Info($"CPC: LTFS version {installedVersion} is in range but update available to {maxVersion}");
                var downloadUrl = manifest.Ltfs_Versions.ContainsKey(maxVersion.ToString()) ? 
                    manifest.Ltfs_Versions[maxVersion.ToString()].Url : null;
                return new DependencyCheckResult(
                    name: "LTFS",
                    result: CheckResultType.UpdateAvailable,
                    installedVersion: installedVersion.ToString(),
                    targetVersion: maxVersion.ToString(),
                    downloadUrl: downloadUrl,
                    helpText: null);
            }

            Logger.Info($"CPC: LTFS version {installedVersion} is at latest supported version");
            // Only an installed version equal to the maximum reaches here. The target is set to
            // the installed version's string, which CheckVisualCpp then uses as the manifest key.
            return new DependencyCheckResult(
                    name: "LTFS",
                    result: CheckResultType.Ok,
                    installedVersion: installedVersion.ToString(),
                    targetVersion: installedVersion.ToString(),
                    downloadUrl: null,
                    helpText: null);
        }

        /// <summary>
        /// Checks the compatibility of all installed Visual C++ Redistributables
        /// with the LTFS version's requirement (if any).
        /// </summary>
        public static DependencyCheckResult CheckVisualCpp(Manifest manifest, DependencyCheckResult ltfsResult, bool isInstalled, IEnumerable<Version>? installedVersions)
        {
            Logger.Debug($"CPC: Checking Visual C++ - Installed: {isInstalled}");
            
            var installedVersionsList = installedVersions?.ToList() ?? new List<Version>();
            // Max relies on Version's ordering; highestInstalledVersion stays null when the list
            // is empty and is reported in the NotConfigured results below.
            var highestInstalledVersion = installedVersionsList.Any() ? installedVersionsList.Max() : null;
            
            if (installedVersionsList.Any())
            {
                Logger.Debug($"CPC: Installed VC++ versions: {string.Join(", ", installedVersionsList)}");
                Logger.Debug($"CPC: Highest installed VC++ version: {highestInstalledVersion}");
            }
            else
            {
                Logger.Debug("CPC: No VC++ versions found");
            }

            // Determine which LTFS version to check against
            string? ltfsVersionToCheck;
            // Set only when LTFS is in range but below the maximum. It controls both the choice of
            // LTFS version below and the extra look at the update's requirement further down.
            bool hasOptionalUpdate = ltfsResult.Result == CheckResultType.UpdateAvailable;
            
            // If LTFS has optional update available, check against currently installed LTFS version
            // If LTFS is at target version, check against target version
            if (hasOptionalUpdate && !string.IsNullOrEmpty(ltfsResult.InstalledVersion))
            {
                ltfsVersionToCheck = ltfsResult.InstalledVersion;
                Logger.Debug($"CPC: LTFS has optional update available, checking VC++ requirements against currently installed LTFS version: {ltfsVersionToCheck}");
            }
            else
            {
                ltfsVersionToCheck = ltfsResult.TargetVersion;
                Logger.Debug($"CPC: Checking VC++ requirements against LTFS target version: {ltfsVersionToCheck}");
            }
            
            // The LTFS version string must be an exact key in Ltfs_Versions. A target of "2.4"
            // only matches the key "2.4", and a NotConfigured LTFS result with a null target
            // always ends here.
            if (string.IsNullOrEmpty(ltfsVersionToCheck) || !manifest.Ltfs_Versions.ContainsKey(ltfsVersionToCheck))
            {
                Logger.Warn($"CPC: Cannot determine VC++ requirements - LTFS version '{ltfsVersionToCheck}' not found in manifest");
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.NotConfigured,
                    installedVersion: highestInstalledVersion?.ToString(),
                    targetVersion: null,
                    downloadUrl: null,
                    helpText: null);
            }

            var ltfsVersion = manifest.Ltfs_Versions[ltfsVersionToCheck];
            // The entry itself may be null if the JSON maps that key to null, so every level is
            // tested before the requirement is read.
            if (ltfsVersion?.Requires?.Visual_Cpp == null)
            {
                Logger.Warn($"CPC: No VC++ requirements found for LTFS version {ltfsVersionToCheck}");
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.NotConfigured,
                    installedVersion: highestInstalledVersion?.ToString(),
                    targetVersion: null,
                    downloadUrl: null,
                    helpText: null);
            }

            var vcRequirement = ltfsVersion.Requires.Visual_Cpp;
            if (string.IsNullOrEmpty(vcRequirement.Version))
            {
                Logger.Warn($"CPC: VC++ version requirement is empty for LTFS version {ltfsVersionToCheck}");
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.NotConfigured,
                    installedVersion: highestInstalledVersion?.ToString(),
                    targetVersion: null,
                    downloadUrl: null,
                    helpText: null);
            }

            Logger.Debug($"CPC: VC++ requirement found for LTFS {ltfsVersionToCheck} - Version: {vcRequirement.Version}, Download URL: {vcRequirement.Url ?? "Not provided"}");

            Version requiredVersion;
            try
            {
                // The Visual C++ version is parsed inside its own try, so a bad value gives a
                // NotConfigured result here instead of reaching the outer catch and voiding the
                // LTFS result as well.
                requiredVersion = new Version(vcRequirement.Version);
                Logger.Debug($"CPC: Required VC++ version parsed as: {requiredVersion}");
            }
            catch (Exception ex)
            {
                Logger.Error($"CPC: Failed to parse required VC++ version '{vcRequirement.Version}': {ex.Message}");
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.NotConfigured,
                    installedVersion: highestInstalledVersion?.ToString(),
                    targetVersion: null,
                    downloadUrl: null,
                    helpText: null);
            }

            // Either a false flag or an empty list counts as missing, so a non-empty list with
            // isInstalled false still reports Missing with the requirement's URL.
            if (!isInstalled || !installedVersionsList.Any())
            {
                Logger.Info($"CPC: VC++ not installed, required version: {requiredVersion}");
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.Missing,
                    installedVersion: null,
                    targetVersion: requiredVersion.ToString(),
                    downloadUrl: vcRequirement.Url,
                    helpText: null);
            }

            // Check if any installed version meets the requirement (exact or higher)
            var compatibleVersions = installedVersionsList.Where(v => v >= requiredVersion).ToList();
            Logger.Debug($"CPC: Checking for compatible VC++ versions (>= {requiredVersion})");
            
            // Any installed version at or above the requirement satisfies it, and the lowest one
            // is reported. For example, with 14.30 required and 14.29, 14.38 and 14.40 installed,
            // 14.38 is reported.
            if (compatibleVersions.Any())
            {
                // Use the lowest compatible version as the installed version
                var bestCompatibleVersion = compatibleVersions.Min()!;
                Logger.Info($"CPC: Found compatible VC++ version: {bestCompatibleVersion} (required: {requiredVersion})");
                
                // If LTFS has optional update, also check if the current VC++ would be compatible with update
                if (hasOptionalUpdate && !string.IsNullOrEmpty(ltfsResult.TargetVersion))
                {
                    // This runs only when LTFS has an optional update. The current requirement is
                    // already met, so the helper can at most report UpdateAvailable and never a
                    // required action.
                    return CheckVcCompatibilityWithLtfsUpdate(manifest, ltfsResult, installedVersionsList, bestCompatibleVersion, requiredVersion);
                }
                
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.Ok,
                    installedVersion: bestCompatibleVersion.ToString(),
                    targetVersion: requiredVersion.ToString(),
                    downloadUrl: null,
                    helpText: null);
            }

            // The list is non-empty here because the empty case returned Missing above, so Max
            // cannot be null. The highest installed version is shown against the requirement.
            var maxInstalled = installedVersionsList.Max()!;
            Logger.Info($"CPC: No compatible VC++ version found - highest installed: {maxInstalled}, required: {requiredVersion}");
            return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.UpgradeRequired,
                    installedVersion: maxInstalled.ToString(),
                    targetVersion: requiredVersion.ToString(),
                    downloadUrl: vcRequirement.Url,
                    helpText: null);
        }

        /// <summary>
        /// Checks if the current VC++ installation would be compatible with an optional LTFS update.
        /// </summary>
        private static DependencyCheckResult CheckVcCompatibilityWithLtfsUpdate(
            Manifest manifest, 
            DependencyCheckResult ltfsResult, 
            List<Version> installedVersionsList, 
            Version bestCompatibleVersion, 
            Version currentRequiredVersion)
        {
            // Called only from CheckVisualCpp once the current Visual C++ requirement is met and
            // LTFS has an optional update with a non-empty TargetVersion, which is the maximum
            // LTFS version.
            Logger.Debug($"CPC: Checking if current VC++ would be compatible with optional LTFS update to {ltfsResult.TargetVersion}");
            
            // Get the VC++ requirements for the target LTFS version
            if (!manifest.Ltfs_Versions.ContainsKey(ltfsResult.TargetVersion!))
            {
                // Because the LTFS update is optional, any missing or unusable data about its
                // Visual C++ requirement leaves the result Ok against the current requirement.
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.Ok,
                    installedVersion: bestCompatibleVersion.ToString(),
                    targetVersion: currentRequiredVersion.ToString(),
                    downloadUrl: null,
                    helpText: null);
            }
            
            var targetLtfsVersion = manifest.Ltfs_Versions[ltfsResult.TargetVersion!];
            if (targetLtfsVersion?.Requires?.Visual_Cpp == null)
            {
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.Ok,
                    installedVersion: bestCompatibleVersion.ToString(),
                    targetVersion: currentRequiredVersion.ToString(),
                    downloadUrl: null,
                    helpText: null);
            }
            
            var targetVcRequirement = targetLtfsVersion.Requires.Visual_Cpp;
            if (string.IsNullOrEmpty(targetVcRequirement.Version))
            {
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.Ok,
                    installedVersion: bestCompatibleVersion.ToString(),
                    targetVersion: currentRequiredVersion.ToString(),
                    downloadUrl: null,
                    helpText: null);
            }
            
            Version? targetRequiredVersion;
            // TryParse is used instead of the Version constructor, so a malformed requirement for
            // the update target only logs a warning and does not throw.
            if (!Version.TryParse(targetVcRequirement.Version, out targetRequiredVersion))
            {
                Logger.Warn($"CPC: Failed to parse VC++ version for LTFS update: {targetVcRequirement.Version}");
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.Ok,
                    installedVersion: bestCompatibleVersion.ToString(),
                    targetVersion: currentRequiredVersion.ToString(),
                    downloadUrl: null,
                    helpText: null);
            }
            
            Logger.Debug($"CPC: VC++ requirement for LTFS update {ltfsResult.TargetVersion}: {targetRequiredVersion}");
            
            // Check if current VC++ is compatible with the target LTFS update
            var updateCompatibleVersions = installedVersionsList.Where(v => v >= targetRequiredVersion).ToList();
            // If any installed version also meets the update's requirement, the result stays Ok
            // and still reports the requirement of the LTFS that is installed now.
            if (updateCompatibleVersions.Any())
            {
                Logger.Info($"CPC: Current VC++ is also compatible with optional LTFS update");
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.Ok,
                    installedVersion: bestCompatibleVersion.ToString(),
                    targetVersion: currentRequiredVersion.ToString(), // Keep current requirement as primary
                    downloadUrl: null,
                    helpText: null);
            }
            else
            {
                Logger.Info($"CPC: Current VC++ works with installed LTFS but would need update for optional LTFS update");
                // For example, installed LTFS 2.3 needs 14.30 and the 2.4 update needs 14.40. With
                // 14.38 installed, the result is UpdateAvailable, with target 14.40 and that
                // requirement's URL, and IsAllOk stays true.
                return new DependencyCheckResult(
                    name: "Visual C++",
                    result: CheckResultType.UpdateAvailable,
                    installedVersion: bestCompatibleVersion.ToString(),
                    targetVersion: targetRequiredVersion.ToString(),
                    downloadUrl: targetVcRequirement.Url,
                    helpText: null);
            }
        }
    }
}
