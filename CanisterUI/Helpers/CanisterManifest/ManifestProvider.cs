/*
 * Loads the dependency manifest JSON and keeps it in one shared instance for later environment
 * checks. It tries a download first and falls back to a copy embedded in the assembly.
 * InitializeManifestAsync must run before CheckEnvironmentDependencies; until it has stored text,
 * every check returns a NotConfigured report instead of throwing. Checks hand the stored JSON and
 * the caller's installed versions to ManifestChecker, and any failure there also becomes a
 * NotConfigured report carrying the error text. Network errors are logged and swallowed, so
 * initialization returns false only when the embedded resource cannot be read.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using log4net;
using FenleNex.Win.Canister.Utilities.Resources;
using System.Reflection;
using CanisterUI.Helpers.CanisterManifest;
using System.Collections.Generic;
using System.Linq;

namespace CanisterUI.Helpers.CanisterManifest
{
    public class ManifestProvider
    {
        #region Static utils

        /// <summary>
        /// Created lazily on the first read of Instance, so every caller shares the same stored
        /// manifest text.
        /// </summary>
        private static ManifestProvider _manifestProvider = null;
        public static ManifestProvider Instance
        {
            get
            {
                if (_manifestProvider == null)
                {
                    _manifestProvider = new ManifestProvider();
                }
                return _manifestProvider;
            }
        }

        #endregion

        #region Private vars
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// Null until InitializeManifestAsync runs, and set back to null when it fails;
        /// CheckEnvironmentDependencies tests only whether this is null or empty.
        /// </summary>
        private string _manifestJson;
        #endregion

        /// <summary>
        /// Private so that the only instance comes from Instance.
        /// </summary>
        private ManifestProvider() { }

        /// <summary>
        /// Gets data from server using HttpClient.
        /// </summary>
        /// <returns>server data</returns>
        private async Task<string> GetDataFromServerAsync(string url)
        {
            // A new client is made for each call and disposed when the download ends.
            using (var httpClient = new HttpClient())
            {
                // A request taking longer than five seconds throws, and GetOnlineManifestAsync
                // catches it, which leads to the embedded fallback.
                httpClient.Timeout = TimeSpan.FromSeconds(5);
                // Asks that no cached copy be used, so a changed manifest on the server is seen on
                // the next start.
                httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue()
                {
                    NoCache = true,
                    NoStore = true
                };
                var response = await httpClient.GetAsync(url);
                // A non-success status throws here and is handled like any other network failure
                // by the caller.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Gets online manifest from server.
        /// </summary>
        /// <returns>Manifest JSON string.</returns>
        private async Task<string> GetOnlineManifestAsync()
        {
            try
            {
                return await GetDataFromServerAsync(Constants.DEPENDENCY_MANIFEST_URL);
            }
            catch (Exception ex)
            {
                _logger.Error($"CPC: Failed to get online manifest: {ex.Message}");
                // Null tells InitializeManifestAsync that the online copy is unavailable.
                return null;
            }
        }

        /// <summary>
        /// Initializes the manifest system by loading manifest (online with fallback to embedded).
        /// </summary>
        /// <returns>True if manifest was loaded successfully, false otherwise.</returns>
        public async Task<bool> InitializeManifestAsync()
        {
            try
            {
                _logger.Info("Initializing dependency manifest...");

                // Try to get online manifest first
                var onlineManifest = await GetOnlineManifestAsync();
                // An empty body also counts as unavailable, so a successful response with no
                // content still falls back to the embedded copy.
                if (!string.IsNullOrEmpty(onlineManifest))
                {
                    _logger.Info("Successfully loaded online dependency manifest");
                    _manifestJson = onlineManifest;
                    return true;
                }

                // Fallback to embedded manifest
                _logger.Info("Online manifest not available, falling back to embedded manifest");
                // Throws FileNotFoundException when the resource is missing, which reaches the
                // catch below and makes the method return false.
                _manifestJson = LoadEmbeddedManifest();
                // The embedded text is not parsed here; malformed JSON only shows up later, inside
                // the check, as a NotConfigured report.
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to initialize manifest: {ex.Message}");
                // Clears any earlier manifest, so after a failed re-initialization checks run in
                // NotConfigured mode.
                _manifestJson = null;
                return false;
            }
        }

        /// <summary>
        /// Checks environment dependencies for the current application version.
        /// </summary>
        /// <param name="appVersion">Current application version</param>
        /// <param name="hasLtfs">Whether LTFS is installed</param>
        /// <param name="installedLtfs">Installed LTFS version</param>
        /// <param name="hasVc">Whether Visual C++ is installed</param>
        /// <param name="installedVcVersions">Installed Visual C++ versions</param>
        /// <returns>Environment check report</returns>
        public EnvironmentCheckReport CheckEnvironmentDependencies(
            string appVersion,
            bool hasLtfs,
            Version installedLtfs,
            bool hasVc,
            IEnumerable<Version> installedVcVersions)
        {
            _logger.Debug($"CPC: CheckEnvironmentDependencies called for app version: {appVersion}");
            _logger.Debug($"CPC: Manifest JSON available: {!string.IsNullOrEmpty(_manifestJson)}");

            try
            {
                if (string.IsNullOrEmpty(_manifestJson))
                {
                    _logger.Warn("CPC: No manifest available for dependency checking");
                    return CreateNotConfiguredReport(installedLtfs, installedVcVersions, "No manifest available");
                }

                _logger.Debug("CPC: Calling ManifestChecker.CheckEnvironmentWithJson");
                // The JSON is passed as raw text on every call, so the manifest is parsed again
                // for each check.
                var report = ManifestChecker.CheckEnvironmentWithJson(
                    _manifestJson,
                    appVersion,
                    hasLtfs,
                    installedLtfs,
                    hasVc,
                    installedVcVersions);

                _logger.Info($"CPC: Environment check completed - LTFS: {report.LtfsResult.Result}, VC++: {report.VisualCppResult.Result}");
                return report;
            }
            catch (Exception ex)
            {
                _logger.Error($"CPC: Failed to check environment dependencies: {ex.Message}", ex);
                // Any exception, from the checker or from the log line above, becomes a report
                // with the message instead of reaching the caller.
                return CreateNotConfiguredReport(installedLtfs, installedVcVersions, $"Dependency check failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Loads the embedded manifest from the Windows-specific manifest file.
        /// </summary>
        /// <returns>Embedded manifest JSON string.</returns>
        private string LoadEmbeddedManifest()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The name must match the embedded resource name exactly, including its prefix, or the
            // stream is null.
            using var stream = assembly.GetManifestResourceStream("Canister.dependencies_manifest_win.json");
            if (stream == null)
            {
                throw new FileNotFoundException("Could not find embedded dependencies resource");
            }
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Creates a "not configured" report when manifest is not available.
        /// </summary>
        /// <param name="installedLtfs">Installed LTFS version</param>
        /// <param name="installedVcVersions">Installed Visual C++ versions</param>
        /// <param name="errorMessage">Error message to include</param>
        /// <returns>Environment check report with NotConfigured results</returns>
        private EnvironmentCheckReport CreateNotConfiguredReport(
            Version installedLtfs,
            IEnumerable<Version> installedVcVersions,
            string errorMessage)
        {
            // A null version list is treated as empty.
            var vcList = installedVcVersions?.ToList() ?? new List<Version>();
            // Reports the highest installed version; for 14.29 and 14.38 it gives 14.38, and an
            // empty list gives null.
            var maxVc = vcList.Any() ? vcList.Max() : null;

            // Both results are NotConfigured and share one message, but the installed versions are
            // still recorded as strings even though no comparison ran.
            return new EnvironmentCheckReport
            {
                LtfsResult = new DependencyCheckResult(
                    "LTFS",
                    CheckResultType.NotConfigured,
                    installedLtfs?.ToString(),
                    null,
                    null,
                    errorMessage
                ),
                VisualCppResult = new DependencyCheckResult(
                    "Visual C++",
                    CheckResultType.NotConfigured,
                    maxVc?.ToString(),
                    null,
                    null,
                    errorMessage
                )
            };
        }
    }
}
