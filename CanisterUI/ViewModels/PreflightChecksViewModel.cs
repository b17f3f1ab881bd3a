/*
 * Drives the preflight check screen: it detects a compatible tape drive, the installed Visual C++
 * runtimes and IBM LTFS, asks ManifestProvider to judge those versions, and turns the results into
 * statuses, texts, buttons and navigation state for the view. RunPreflightChecks does the
 * detection and stores the manifest report in _manifestReport. UpdateViewModelState then derives
 * the statuses, texts and buttons from that report, the drive collection and the detected flags,
 * so it can be rerun cheaply when drives change or the page is shown again. Its pass result feeds
 * PreflightChecksPassed, whose setter may start an auto-proceed, and SetNavigationProperties,
 * which enables or disables the forward arrow. The download commands reuse the stored report's
 * URLs, and a key handler lets a typed phrase followed by Enter skip the checks.
 */
using CanisterUI.Helpers;
using CanisterUI.Helpers.CanisterManifest;
using CanisterUI.Pages;
using CommunityToolkit.Mvvm.Input;
using FenleNex.Win.Canister.CanisterEngine;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.HardwareInterface;
using FenleNex.Win.Canister.Utilities.RegistryAccess;
using FenleNex.Win.SharedDependencies.LicenseController.License;
using FenleNex.Win.SharedDependencies.Utilities.Browser;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace CanisterUI.ViewModels
{
    /// <summary>
    /// All work starts in the constructor; there is no separate load step before the first checks
    /// run.
    /// </summary>
    public class PreflightChecksViewModel : ViewModelBase
    {
        /// <summary>
        /// Result of the last manifest check. It is null before the first check, after Reset, or
        /// when the check threw. UpdateViewModelState treats null as the error state, and the
        /// download commands then find no URL in it.
        /// </summary>
        private EnvironmentCheckReport _manifestReport;

        #region Events
        #endregion

        #region Timer
        /// <summary>
        /// Delay handed to NavigationProvider.AutoProceedFromCPC when the checks pass and nothing
        /// needs updating.
        /// </summary>
        const int AUTO_PROCEED_DELAY = 5000;
        #endregion

        /// <summary>
        /// Bound to the view's buttons; each is a RelayCommand created in the constructor and opens
        /// a page in the default browser.
        /// </summary>
        public ICommand InstallVisualCClicked { get; set; }
        public ICommand InstallLtfsClicked { get; set; }
        public ICommand UpdateFirmwareClicked { get; set; }

        public BitmapImage AppIcon => UIDefines.AppIcon;

        #region Property

        private bool _preflightChecksPassed;
        /// <summary>
        /// The setter acts only on a real change, so auto-proceed is requested once per transition
        /// to true, not on every UpdateViewModelState. It also needs an active license and no
        /// firmware or software update. UpdateViewModelState assigns FirmwareUpdateAvailable and
        /// SoftwareUpdateAvailable before this property, so the setter sees the values from the
        /// same pass.
        /// </summary>
        public bool PreflightChecksPassed
        {
            get => _preflightChecksPassed;
            set
            {
                if (_preflightChecksPassed != value)
                {
                    _preflightChecksPassed = value;
                    // Example: passing with an active license while FirmwareUpdateAvailable is
                    // true still raises the change notification, but no auto-proceed is requested.
                    if (value && LicenseController.Instance.LicenseInformation.LicenseActive && !FirmwareUpdateAvailable && !SoftwareUpdateAvailable)
                    {
                        NavigationProvider.Instance.AutoProceedFromCPC(AUTO_PROCEED_DELAY);
                    }
                    OnPropertyChanged(nameof(PreflightChecksPassed));
                }
            }
        }

        /// <summary>
        /// Computed on every read from the engine's drive list, so it has no backing field and
        /// raises no change on its own; the drive collection handler and RunPreflightChecks raise
        /// it by hand.
        /// </summary>
        public bool CompatibleLtoDriveConnected
        {
            get => CanEngineProvider.Instance.TapeDriveInfos.Any(drive => drive.Compatible);
        }

        /// <summary>
        /// Set by RunPreflightChecks; true when either runtime family reported both its flag and a
        /// version.
        /// </summary>
        private bool _visualCInstalled;
        public bool VisualCInstalled
        {
            get => _visualCInstalled;
            set
            {
                if (_visualCInstalled != value)
                {
                    _visualCInstalled = value;
                    OnPropertyChanged(nameof(VisualCInstalled));
                }
            }
        }

        /// <summary>
        /// Highest detected runtime version, or null when none was found.
        /// </summary>
        private Version _visualCVersion;
        public Version VisualCVersion
        {
            get => _visualCVersion;
            set
            {
                if (_visualCVersion != value)
                {
                    _visualCVersion = value;
                    OnPropertyChanged(nameof(VisualCVersion));
                }
            }
        }

        /// <summary>
        /// True only when the manifest judged the runtime Ok; an available update counts as not up
        /// to date here.
        /// </summary>
        private bool _visualCUpToDate;
        public bool VisualCUpToDate
        {
            get => _visualCUpToDate;
            set
            {
                if (_visualCUpToDate != value)
                {
                    _visualCUpToDate = value;
                    OnPropertyChanged(nameof(VisualCUpToDate));
                }
            }
        }

        /// <summary>
        /// Filled from LtfsHelper.IsInstalled in RunPreflightChecks and passed on to the manifest
        /// check.
        /// </summary>
        private bool _ibmLtfsInstalled;
        public bool IbmLtfsInstalled
        {
            get => _ibmLtfsInstalled;
            set
            {
                if (_ibmLtfsInstalled != value)
                {
                    _ibmLtfsInstalled = value;
                    OnPropertyChanged(nameof(IbmLtfsInstalled));
                }
            }
        }

        /// <summary>
        /// Set only when a version could be parsed from the registry; Reset leaves it as it was.
        /// </summary>
        private Version _ibmLtfsVersion;
        public Version IbmLtfsVersion
        {
            get => _ibmLtfsVersion;
            set
            {
                if (_ibmLtfsVersion != value)
                {
                    _ibmLtfsVersion = value;
                    OnPropertyChanged(nameof(IbmLtfsVersion));
                }
            }
        }

        /// <summary>
        /// Unlike VisualCUpToDate, true for both Ok and UpdateAvailable manifest results.
        /// </summary>
        private bool _ibmLtfsVersionUpToDate;
        public bool IbmLtfsVersionUpToDate
        {
            get => _ibmLtfsVersionUpToDate;
            set
            {
                if (_ibmLtfsVersionUpToDate != value)
                {
                    _ibmLtfsVersionUpToDate = value;
                    OnPropertyChanged(nameof(IbmLtfsVersionUpToDate));
                }
            }
        }

        /// <summary>
        /// Detected and shown only; it takes no part in the pass decision.
        /// </summary>
        private bool _quantumLtfsInstalled;
        public bool QuantumLtfsInstalled
        {
            get => _quantumLtfsInstalled;
            set
            {
                if (_quantumLtfsInstalled != value)
                {
                    _quantumLtfsInstalled = value;
                    OnPropertyChanged(nameof(QuantumLtfsInstalled));
                }
            }
        }

        /// <summary>
        /// Stays true while the screen is still searching. UpdateViewModelState clears it for a
        /// compatible drive or for an unsupported HP/HPE drive.
        /// </summary>
        private bool _loadingIconVisible;
        public bool LoadingIconVisible
        {
            get => _loadingIconVisible;
            set
            {
                if (_loadingIconVisible != value)
                {
                    _loadingIconVisible = value;
                    OnPropertyChanged(nameof(LoadingIconVisible));
                }
            }
        }

        /// <summary>
        /// The LTO, VisualC and LTFS statuses start at INTERMEDIATE in Reset and are rewritten
        /// together at the end of UpdateViewModelState.
        /// </summary>
        private CPCStatus _ltoStatus;
        public CPCStatus LtoStatus
        {
            get => _ltoStatus;
            set
            {
                if (_ltoStatus != value)
                {
                    _ltoStatus = value;
                    OnPropertyChanged(nameof(LtoStatus));
                }
            }
        }

        private CPCStatus _visualCStatus;
        public CPCStatus VisualCStatus
        {
            get => _visualCStatus;
            set
            {
                if (_visualCStatus != value)
                {
                    _visualCStatus = value;
                    OnPropertyChanged(nameof(VisualCStatus));
                }
            }
        }

        private CPCStatus _ltfsStatus;
        public CPCStatus LtfsStatus
        {
            get => _ltfsStatus;
            set
            {
                if (_ltfsStatus != value)
                {
                    _ltfsStatus = value;
                    OnPropertyChanged(nameof(LtfsStatus));
                }
            }
        }

        private string _ltoStatusText;
        public string LtoStatusText
        {
            get => _ltoStatusText;
            set
            {
                if (_ltoStatusText != value)
                {
                    _ltoStatusText = value;
                    OnPropertyChanged(nameof(LtoStatusText));
                }
            }
        }

        private string _visualCStatusText;
        public string VisualCStatusText
        {
            get => _visualCStatusText;
            set
            {
                if (_visualCStatusText != value)
                {
                    _visualCStatusText = value;
                    OnPropertyChanged(nameof(VisualCStatusText));
                }
            }
        }

        private string _ltfsStatusText;
        public string LtfsStatusText
        {
            get => _ltfsStatusText;
            set
            {
                if (_ltfsStatusText != value)
                {
                    _ltfsStatusText = value;
                    OnPropertyChanged(nameof(LtfsStatusText));
                }
            }
        }

        /// <summary>
        /// Recomputed on each UpdateViewModelState from the last compatible drive; false when no
        /// compatible drive is present.
        /// </summary>
        private bool _firmwareUpdateAvailable;
        public bool FirmwareUpdateAvailable
        {
            get => _firmwareUpdateAvailable;
            set
            {
                if (_firmwareUpdateAvailable != value)
                {
                    _firmwareUpdateAvailable = value;
                    OnPropertyChanged(nameof(FirmwareUpdateAvailable));
                }
            }
        }

        /// <summary>
        /// Holds the formatted latest-version text whenever a compatible drive exists, even if no
        /// update is available, and is empty otherwise.
        /// </summary>
        private string _firmwareUpdateAvailableText;
        public string FirmwareUpdateAvailableText
        {
            get => _firmwareUpdateAvailableText;
            set
            {
                if (_firmwareUpdateAvailableText != value)
                {
                    _firmwareUpdateAvailableText = value;
                    OnPropertyChanged(nameof(FirmwareUpdateAvailableText));
                }
            }
        }

        /// <summary>
        /// Shown for the Missing, UpgradeRequired and UpdateAvailable runtime results, and hidden
        /// when the manifest report is null.
        /// </summary>
        private bool _showVCButton = false;
        public bool ShowVCButton
        {
            get => _showVCButton;
            set
            {
                if (_showVCButton != value)
                {
                    _showVCButton = value;
                    OnPropertyChanged(nameof(ShowVCButton));
                }
            }
        }

        /// <summary>
        /// Shown for every LTFS result except Ok and unlisted values, and hidden when the manifest
        /// report is null.
        /// </summary>
        private bool _showLtfsButton = false;
        public bool ShowLtfsButton
        {
            get => _showLtfsButton;
            set
            {
                if (_showLtfsButton != value)
                {
                    _showLtfsButton = value;
                    OnPropertyChanged(nameof(ShowLtfsButton));
                }
            }
        }

        /// <summary>
        /// Switches between the install and update labels depending on the runtime result.
        /// </summary>
        private string _vcButtonText;
        public string VCButtonText
        {
            get => _vcButtonText;
            set
            {
                if (_vcButtonText != value)
                {
                    _vcButtonText = value;
                    OnPropertyChanged(nameof(VCButtonText));
                }
            }
        }

        /// <summary>
        /// For DowngradeRequired and Blacklisted the label carries the target version after the
        /// install text.
        /// </summary>
        private string _ltfsButtonText;
        public string LtfsButtonText
        {
            get => _ltfsButtonText;
            set
            {
                if (_ltfsButtonText != value)
                {
                    _ltfsButtonText = value;
                    OnPropertyChanged(nameof(LtfsButtonText));
                }
            }
        }

        /// <summary>
        /// True when VC++ or LTFS ends at UPDATEAVAILABLE after the status hierarchy; it blocks
        /// auto-proceed in the PreflightChecksPassed setter.
        /// </summary>
        private bool _softwareUpdateAvailable;
        public bool SoftwareUpdateAvailable
        {
            get => _softwareUpdateAvailable;
            set
            {
                if (_softwareUpdateAvailable != value)
                {
                    _softwareUpdateAvailable = value;
                    OnPropertyChanged(nameof(SoftwareUpdateAvailable));
                }
            }
        }
        #endregion

        /// <summary>
        /// Order matters here. EngineStatus is set first. The events are subscribed before
        /// RunPreflightChecks, so drive changes after that point refresh the screen. Key listening
        /// starts last.
        /// </summary>
        public PreflightChecksViewModel()
        {
            Logger.Info("CPC: Initializing Preflight Checks...");
            // When on this screen we can not write data to the HW. Important that we do not run any backups from TapeMaintenance or Recall Page when on this screen.
            CanEngineProvider.Instance.EngineStatus = EngineStatus.CPC;

            #region ICommands
            InstallVisualCClicked = new RelayCommand(DownloadVisualC);
            InstallLtfsClicked = new RelayCommand(DownloadLtfs);
            UpdateFirmwareClicked = new RelayCommand(UpdateFirmware);
            #endregion

            #region Events
            CanEngineProvider.Instance.TapeDriveInfos.CollectionChanged += TapeDriveInfos_CollectionChanged;
            NavigationProvider.Instance.PageChanged += NavigationProvider_PageChanged;
            #endregion

            RunPreflightChecks();

            StartListeningForKeys();
        }

        /// <summary>
        /// Returning to this page rebuilds the display with UpdateViewModelState from the stored
        /// report and flags. Detection and the manifest check are not repeated; only
        /// RunPreflightChecks does those. Leaving the page stops the key handler, so typing on
        /// other pages is not collected.
        /// </summary>
        private void NavigationProvider_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Perform checks again when we come back to this page
            if (e.NewPage.PageType == ApplicationPage.PREFLIGHTCHECKS)
            {
                StartListeningForKeys();
                UpdateViewModelState();
            }
            else if (e.OldPage.PageType == ApplicationPage.PREFLIGHTCHECKS)
            {
                StopListeningForKeys();
            }
        }

        /// <summary>
        /// Logs the change, then re-raises CompatibleLtoDriveConnected and recomputes the whole
        /// display. Adding or removing a drive can change the LTO status and, through the
        /// hierarchy, the VC++ and LTFS statuses as well.
        /// </summary>
        private void TapeDriveInfos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Logger.Debug($"CPC: Tape drive collection changed - Action: {e.Action}");
            
            if (e.NewItems != null)
            {
                Logger.Debug($"CPC: New drives added: {e.NewItems.Count}");
            }
            
            if (e.OldItems != null)
            {
                Logger.Debug($"CPC: Drives removed: {e.OldItems.Count}");
            }
            
            OnPropertyChanged(nameof(CompatibleLtoDriveConnected));
            UpdateViewModelState();
        }

        #region Cheat Code Stuff
        /// <summary>
        /// Attaches OnKeyDown to the main window's key-down event; StopListeningForKeys removes it
        /// when the page is left or the phrase matches.
        /// </summary>
        private void StartListeningForKeys()
        {
            Keyboard.AddKeyDownHandler(Application.Current.MainWindow, OnKeyDown);
        }
        private void StopListeningForKeys()
        {
            Keyboard.RemoveKeyDownHandler(Application.Current.MainWindow,OnKeyDown);
        }
        /// <summary>
        /// Keys typed since the last Enter; only Enter clears it.
        /// </summary>
        private string _typedPhrase = "";
        private readonly string _cheatCode = "IDKFA";

        /// <summary>
        /// Collects key names and, on Enter, compares them with _cheatCode, ignoring case. A match
        /// stops listening and moves forward whether or not the checks passed. Each key adds its
        /// Key enum name, so a letter adds one character while other keys add longer names. For
        /// example, a Shift press adds "LeftShift", and the phrase then fails until the next Enter
        /// clears it.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (string.Equals(_typedPhrase, _cheatCode, StringComparison.OrdinalIgnoreCase))
                {
                    StopListeningForKeys();
                    Logger.Debug("CPC: Cheat code entered, skipping Preflight Checks");
                    NavigationProvider.Instance.NavigateForward();
                }

                _typedPhrase = ""; // Reset after pressing Enter
            }
            else
            {
                _typedPhrase += e.Key.ToString();
            }
        }
        #endregion

        #region Manifest-Based Dependency Check Methods
        /// <summary>
        /// Runs the full detection in a fixed order. CheckManifestDependencies reads
        /// IbmLtfsInstalled and VisualCInstalled, which are set just before it.
        /// UpdateViewModelState reads the report that CheckManifestDependencies stores.
        /// </summary>
        public void RunPreflightChecks()
        {
            Logger.Info("CPC: Starting preflight checks");

            // Reset results before running checks
            Reset();
            
            // Check LTO drives
            OnPropertyChanged(nameof(CompatibleLtoDriveConnected));
            Logger.Info($"CPC: Compatible LTO drive connected: {CompatibleLtoDriveConnected}");

            // Detect all installed VC++ versions
            VisualCRuntimeStatus vcStatus = VisualCRuntimeDetector.Detect();

            // Collects one version per runtime family. A family counts only when both its flag and
            // its version are present.
            var allInstalledVcVersions = new List<Version>();
            bool anyVcInstalled = false;

            if (vcStatus.HasVc2010 && vcStatus.Vc2010?.Version != null)
            {
                anyVcInstalled = true;
                allInstalledVcVersions.Add(vcStatus.Vc2010.Version);
                Logger.Debug($"CPC: Found VC++ 2010 version: {vcStatus.Vc2010.Version}");
            }
            else
            {
                Logger.Debug("CPC: VC++ 2010 not found or version not available");
            }
            if (vcStatus.HasVc2015OrLater && vcStatus.Vc2015Plus?.Version != null)
            {
                anyVcInstalled = true;
                allInstalledVcVersions.Add(vcStatus.Vc2015Plus.Version);
                Logger.Debug($"CPC: Found VC++ 2015+ version: {vcStatus.Vc2015Plus.Version}");
            }
            else
            {
                Logger.Debug("CPC: VC++ 2015+ not found or version not available");
            }

            VisualCInstalled = anyVcInstalled;
            // Version compares component by component, so with 10.0 and 14.3 found the highest is
            // 14.3; with none found the result is null.
            VisualCVersion = allInstalledVcVersions.Any() ? allInstalledVcVersions.Max() : null;
            Logger.Info($"CPC: Visual C++ detection complete - Installed: {VisualCInstalled}, Highest version: {VisualCVersion}");

            // Check IBM LTFS installation
            Logger.Info("CPC: Checking IBM LTFS installation");
            IbmLtfsInstalled = IsIbmLtfsInstalled();
            Logger.Info($"CPC: IBM LTFS installed: {IbmLtfsInstalled}");

            Version installedLtfsVersion = null;
            if (IbmLtfsInstalled)
            {
                Logger.Debug("CPC: Extracting LTFS version from registry");
                // The registry value is a free-form string, so the version is extracted with a
                // regex rather than parsed directly.
                string ltfsVersionString = RegistryUtility.GetValueStringFromSubKey(@"SOFTWARE\IBM\LTFS\Version", "LibLTFS");
                Logger.Debug($"CPC: Raw LTFS version string from registry: '{ltfsVersionString}'");

                if (!string.IsNullOrEmpty(ltfsVersionString))
                {
                    // IBM LTFS version can be like "Version: 2.1.4.0", "2.1.4.0" or "(2.4.1.0)"
                    string pattern = @"(\d+\.\d+\.\d+\.\d+)";
                    // Takes the first four-part dotted number in the string. A three-part value
                    // such as 2.1.4 has no match and leaves installedLtfsVersion null, and the
                    // manifest check then receives that null.
                    Match match = Regex.Match(ltfsVersionString, pattern);
                    if (match.Success)
                    {
                        installedLtfsVersion = new Version(match.Groups[1].Value);
                        Logger.Debug($"CPC: Extracted LTFS version: {installedLtfsVersion}");
                    }
                    else
                    {
                        Logger.Warn($"CPC: Failed to extract version from LTFS version string using pattern '{pattern}'");
                    }
                }
                else
                {
                    Logger.Warn("CPC: LTFS version string is null or empty");
                }
            }

            // Check manifest dependencies
            Logger.Debug("CPC: Starting manifest dependency check");
            // Passes the parsed LTFS version, which may be null, together with every runtime
            // version rather than only the highest.
            CheckManifestDependencies(installedLtfsVersion, allInstalledVcVersions);

            // Check Quantum LTFS
            Logger.Debug("CPC: Checking Quantum LTFS installation");
            QuantumLtfsInstalled = IsQuantumLtfsInstalled();
            Logger.Debug($"CPC: Quantum LTFS installed: {QuantumLtfsInstalled}");

            // Update state and navigation
            Logger.Debug("CPC: Updating view model state");
            UpdateViewModelState();

            Logger.Info("CPC: Preflight checks completed");
        }

        /// <summary>
        /// Check IBM LTFS dependencies on the Manifest for the installed LTFS and VC++ version.
        /// </summary>
        /// <param name="installedLtfsVersion">The LTFS version installed on the machine, checked against the manifest.</param>
        /// <param name="installedVcVersions">The VC++ redistributable versions installed on the machine, checked against the manifest.</param>
        private void CheckManifestDependencies(Version installedLtfsVersion, List<Version> installedVcVersions)
        {
            // Any exception from reading the app version, from the manifest call or from reading
            // the report lands in the catch. The catch leaves _manifestReport null, so
            // UpdateViewModelState shows its error state.
            Logger.Info("CPC: Starting manifest dependency check");

            try
            {
                var currentAppVersion = ApplicationInfo.ApplicationVersion.ToString();
                Logger.Debug($"CPC: Checking dependencies for app version: {currentAppVersion}");

                // Log input state
                Logger.Debug($"CPC: Input - LTFS installed: {IbmLtfsInstalled}, LTFS version: {installedLtfsVersion}");
                Logger.Debug($"CPC: Input - VC++ installed: {VisualCInstalled}, VC++ versions: {string.Join(", ", installedVcVersions)}");
                
                // The installed flags travel alongside the versions. An installed LTFS whose
                // version could not be parsed therefore reaches the check as true with a null
                // version.
                var report = ManifestProvider.Instance.CheckEnvironmentDependencies(
                    currentAppVersion,
                    IbmLtfsInstalled,
                    installedLtfsVersion,
                    VisualCInstalled,
                    installedVcVersions
                );
                
                Logger.Debug($"CPC: Manifest check completed - LTFS result: {report.LtfsResult.Result}, VC++ result: {report.VisualCppResult.Result}");
                
                // Update UI properties with manifest results
                if (installedLtfsVersion != null)
                {
                    // Only overwritten when a version was parsed, so a failed parse keeps any
                    // earlier value.
                    IbmLtfsVersion = installedLtfsVersion;
                    Logger.Debug($"CPC: Set IbmLtfsVersion to: {installedLtfsVersion}");
                }
                
                // LTFS accepts UpdateAvailable as up to date, while VC++ below accepts only Ok.
                // Both flags feed the fallback part of the pass condition in UpdateViewModelState.
                var ltfsUpToDate = report.LtfsResult.Result == CheckResultType.Ok || 
                                  report.LtfsResult.Result == CheckResultType.UpdateAvailable;
                IbmLtfsVersionUpToDate = ltfsUpToDate;
                Logger.Debug($"CPC: LTFS up to date: {ltfsUpToDate} (result: {report.LtfsResult.Result})");
                
                var vcUpToDate = report.VisualCppResult.Result == CheckResultType.Ok;
                VisualCUpToDate = vcUpToDate;
                Logger.Debug($"CPC: VC++ up to date: {vcUpToDate} (result: {report.VisualCppResult.Result})");
                
                // Store report for UI updates
                _manifestReport = report;
            }
            catch (Exception ex)
            {
                Logger.Error($"CPC: Failed to check manifest dependencies: {ex.Message}", ex);
                // Fall back to the error state in UpdateViewModelState
                _manifestReport = null;
            }
        }

        /// <summary>
        /// Puts the screen back into its searching state before a new run. VisualCVersion,
        /// IbmLtfsVersion, QuantumLtfsInstalled, LoadingIconVisible, FirmwareUpdateAvailable and
        /// PreflightChecksPassed are left untouched. All of them except IbmLtfsVersion are
        /// rewritten later in the run; IbmLtfsVersion changes only when a version is parsed.
        /// </summary>
        private void Reset()
        {
            VisualCInstalled = false;
            VisualCUpToDate = false;
            IbmLtfsInstalled = false;
            IbmLtfsVersionUpToDate = false;
            SoftwareUpdateAvailable = false;
            
            LtoStatusText = Localization.Properties.Canister.PreflightChecksLookingForLtoDrives;
            LtfsStatusText = Localization.Properties.Canister.PreflightChecksLookingForLTFS;
            VisualCStatusText = Localization.Properties.Canister.PrefligthChecksLookingForVisualC;
            ShowVCButton = false;
            ShowLtfsButton = false;
            VCButtonText = Localization.Properties.Canister.PreflightChecksInstallCapital;
            LtfsButtonText = Localization.Properties.Canister.PreflightChecksInstallCapital;
            
            // Reset manifest report
            _manifestReport = null;
            
            LtoStatus = CPCStatus.INTERMEDIATE;
            VisualCStatus = CPCStatus.INTERMEDIATE;
            LtfsStatus = CPCStatus.INTERMEDIATE;
        }

        /// <summary>
        /// Computes every displayed value into locals first and assigns the properties together at
        /// the end, so bindings see no half-computed state from this method. It reads the drive
        /// collection, _manifestReport and the detection flags but runs no detection itself, so it
        /// can run on each drive change and each page return.
        /// </summary>
        private void UpdateViewModelState()
        {
            Logger.Debug("CPC: Starting view model state update");

            // These defaults match the searching state Reset shows; the LTO values keep them when
            // no drive is found.
            bool loadingIconVisible = true;
            CPCStatus ltoStatus = CPCStatus.INTERMEDIATE;
            string ltoStatusText = Localization.Properties.Canister.PreflightChecksLookingForLtoDrives;
            CPCStatus visualCStatus = CPCStatus.INTERMEDIATE;
            string visualCStatusText = Localization.Properties.Canister.PrefligthChecksLookingForVisualC;
            bool showVcButton = false;
            string vcButtonText = Localization.Properties.Canister.PreflightChecksInstallCapital;
            CPCStatus ltfsStatus = CPCStatus.INTERMEDIATE;
            string ltfsStatusText = Localization.Properties.Canister.PreflightChecksLookingForLTFS;
            bool showLtfsButton = false;
            string ltfsButtonText = Localization.Properties.Canister.PreflightChecksInstallCapital;

            bool firmwareUpdateAvailable = false;
            string firmwareUpdateAvailableText = string.Empty;

            Logger.Debug($"CPC: Compatible LTO drive connected: {CompatibleLtoDriveConnected}");

            // Status hierarchy with manifest support
            if (CompatibleLtoDriveConnected)
            {
                Logger.Info("CPC: Compatible LTO drive found, checking firmware");
                loadingIconVisible = false;
                // With several compatible drives, the last one in the collection is shown and
                // checked for firmware.
                var drive = CanEngineProvider.Instance.TapeDriveInfos
                    .Where(drive => drive.Compatible).Last();

                Logger.Debug($"CPC: Drive details - Vendor: {drive.Vendor}, Generation: {drive.GenerationNo}, Height: {drive.DriveHeight}, Firmware: {drive.Firmware}");
                
                string firmwareLatestAvailable;
                // Returns whether newer firmware exists and outputs the latest version for the
                // text below.
                firmwareUpdateAvailable = Helpers.FirmwareUpdates.FirmwareUpdatesProvider.Instance.UpdateAvailable(drive.Vendor, drive.GenerationNo, drive.DriveHeight, drive.Firmware, out firmwareLatestAvailable);

                Logger.Info($"CPC: Firmware update available: {firmwareUpdateAvailable}, Latest version: {firmwareLatestAvailable}");
                
                firmwareUpdateAvailableText = string.Format(Localization.Properties.Canister.PreflightChecksFirmwareUpdateAvailable, firmwareLatestAvailable);

                ltoStatusText = $"{drive.Vendor} ({drive.GenerationNo}, {drive.Firmware})";
                // A drive with an available firmware update is still treated as usable, because
                // the hierarchy below accepts UPDATEAVAILABLE like SUCCESS.
                ltoStatus = firmwareUpdateAvailable ? CPCStatus.UPDATEAVAILABLE : CPCStatus.SUCCESS;

                Logger.Debug($"CPC: LTO status set to: {ltoStatus}");
            }
            else if (CanEngineProvider.Instance.TapeDriveInfos.Any(drive => drive.Vendor == "HP" || drive.Vendor == "HPE"))
            {
                // Reached only when no compatible drive exists. The vendor match is exact and
                // case-sensitive, so a vendor of "hp" falls through to the waiting branch.
                Logger.Warn("CPC: HP/HPE drive detected - not supported");
                loadingIconVisible = false;
                ltoStatus = CPCStatus.FAILED;
                ltoStatusText = Localization.Properties.Canister.PreflightChecksHPDrivesNotSupported;
            }
            else
            {
                Logger.Debug("CPC: No compatible LTO drive found, continuing to wait");
            }

            // A null report means the manifest check threw or has not run since Reset.
            if (_manifestReport != null)
            {
                Logger.Debug("CPC: Processing manifest report results");

                // Get detailed dependency check results (single source of truth)
                var ltfsResult = _manifestReport.LtfsResult;
                var vcppResult = _manifestReport.VisualCppResult;
                
                Logger.Debug($"CPC: LTFS result: {ltfsResult.Result}, VC++ result: {vcppResult.Result}");

                // Compute VC++ UI display
                switch (vcppResult.Result)
                {
                    // Missing and UpgradeRequired both fail the runtime check and show the install
                    // button. UpdateAvailable below shows an update button but is not a failure.
                    case CheckResultType.Missing:
                        Logger.Info("CPC: VC++ is missing");
                        visualCStatusText = Localization.Properties.Canister.PreflightChecksVisualCNotInstalled;
                        visualCStatus = CPCStatus.FAILED;
                        showVcButton = true;
                        vcButtonText = Localization.Properties.Canister.PreflightChecksInstall;
                        break;
                        
                    case CheckResultType.UpgradeRequired:
                        Logger.Info($"CPC: VC++ upgrade required to version {vcppResult.TargetVersion}");
                        visualCStatusText = string.Format(Localization.Properties.Canister.PreflightChecksVisualCVersionRequired, vcppResult.TargetVersion);
                        visualCStatus = CPCStatus.FAILED;
                        showVcButton = true;
                        vcButtonText = Localization.Properties.Canister.PreflightChecksInstall;
                        break;
                        
                    case CheckResultType.UpdateAvailable:
                        Logger.Info($"CPC: VC++ update available to version {vcppResult.TargetVersion}");
                        visualCStatusText = string.Format(Localization.Properties.Canister.PreflightChecksVisualCUpdateAvailable, vcppResult.TargetVersion);
                        visualCStatus = CPCStatus.UPDATEAVAILABLE;
                        showVcButton = true;
                        vcButtonText = Localization.Properties.Canister.PreflightChecksUpdate;
                        break;
                        
                    case CheckResultType.Ok:
                        Logger.Info($"CPC: VC++ is OK - version {vcppResult.InstalledVersion}");
                        visualCStatusText = Localization.Properties.Canister.PreflightChecksVisualCInstalled;
                        visualCStatus = CPCStatus.SUCCESS;
                        showVcButton = false;
                        break;
                        
                    // Any other result, including values not listed here, leaves the runtime
                    // neutral with no button.
                    default:
                        Logger.Warn($"CPC: VC++ status is not configured or unknown: {vcppResult.Result}");
                        visualCStatusText = Localization.Properties.Canister.PreflightChecksVisualCUnknow;
                        visualCStatus = CPCStatus.INTERMEDIATE;
                        showVcButton = false;
                        break;
                }

                // Compute LTFS UI display  
                switch (ltfsResult.Result)
                {
                    case CheckResultType.Missing:
                        Logger.Info("CPC: LTFS is missing");
                        ltfsStatusText = Localization.Properties.Canister.PreflightChecksIBMLTFSNotInstalled;
                        showLtfsButton = true;
                        ltfsButtonText = Localization.Properties.Canister.PreflightChecksInstall;
                        ltfsStatus = CPCStatus.FAILED;
                        break;
                        
                    case CheckResultType.UpgradeRequired:
                        Logger.Info($"CPC: LTFS needs update - {ltfsResult.Result}, target version: {ltfsResult.TargetVersion}");
                        ltfsStatusText = string.Format(Localization.Properties.Canister.PreflightChecksLTFSVersionRequired, ltfsResult.TargetVersion);
                        ltfsStatus = CPCStatus.FAILED;
                        showLtfsButton = true;
                        ltfsButtonText = Localization.Properties.Canister.PreflightChecksInstall;
                        break;
                        
                    case CheckResultType.DowngradeRequired:
                        Logger.Info($"CPC: LTFS needs downgrade - {ltfsResult.Result}, target version: {ltfsResult.TargetVersion}");
                        ltfsStatusText = Localization.Properties.Canister.PreflightChecksLTFSVersionTooNew;
                        ltfsStatus = CPCStatus.FAILED;
                        showLtfsButton = true;
                        ltfsButtonText = Localization.Properties.Canister.PreflightChecksInstall + " " + ltfsResult.TargetVersion;
                        break;
                        
                    case CheckResultType.Blacklisted:
                        Logger.Info($"CPC: LTFS is blacklisted - {ltfsResult.Result}, target version: {ltfsResult.TargetVersion}");
                        ltfsStatusText = Localization.Properties.Canister.PreflightChecksLTFSVersionBlacklisted;
                        ltfsStatus = CPCStatus.FAILED;
                        showLtfsButton = true;
                        ltfsButtonText = Localization.Properties.Canister.PreflightChecksInstall + " " + ltfsResult.TargetVersion;
                        break;
                        
                    case CheckResultType.UpdateAvailable:
                        Logger.Info($"CPC: LTFS update available to version {ltfsResult.TargetVersion}");
                        ltfsStatusText = string.Format(Localization.Properties.Canister.PreflightChecksLTFSUpdateAvailable, ltfsResult.TargetVersion);
                        ltfsStatus = CPCStatus.UPDATEAVAILABLE;
                        showLtfsButton = true;
                        ltfsButtonText = Localization.Properties.Canister.PreflightChecksUpdate;
                        break;
                        
                    case CheckResultType.Ok:
                        Logger.Info($"CPC: LTFS is OK - version {ltfsResult.InstalledVersion}");
                        ltfsStatusText = Localization.Properties.Canister.PreflightChecksLTFSInstalled;
                        ltfsStatus = CPCStatus.SUCCESS;
                        showLtfsButton = false;
                        break;
                        
                    default:
                        Logger.Warn($"CPC: LTFS status is not configured or unknown: {ltfsResult.Result}");
                        ltfsStatusText = Localization.Properties.Canister.PreflightChecksLtfsUnknown;
                        ltfsStatus = CPCStatus.INTERMEDIATE;
                        showLtfsButton = false;
                        break;
                }

                // Apply status hierarchy logic
                Logger.Debug($"CPC: Before hierarchy - LTO: {ltoStatus}, VC++: {visualCStatus}, LTFS: {ltfsStatus}");

                // Hierarchy step one: VC++ shows its own status only once the drive is usable
                // (SUCCESS or UPDATEAVAILABLE); otherwise it is forced to INTERMEDIATE. Only the
                // status changes; the text and button values stay as computed above.
                var vcHierarchyChanged = (ltoStatus != CPCStatus.SUCCESS && ltoStatus != CPCStatus.UPDATEAVAILABLE) ? CPCStatus.INTERMEDIATE : visualCStatus;
                if (visualCStatus != vcHierarchyChanged)
                {
                    Logger.Debug($"CPC: VC++ status changed by hierarchy: {visualCStatus} -> {vcHierarchyChanged}");
                }
                visualCStatus = vcHierarchyChanged;

                // Step two: LTFS shows its own status only when both the drive and the already
                // adjusted VC++ status are usable. Example: a drive at SUCCESS, VC++ FAILED from
                // Missing and LTFS Ok gives VC++ FAILED and LTFS INTERMEDIATE.
                var ltfsStatusHierarchyChanged = (ltoStatus == CPCStatus.SUCCESS || ltoStatus == CPCStatus.UPDATEAVAILABLE) && (visualCStatus == CPCStatus.SUCCESS || visualCStatus == CPCStatus.UPDATEAVAILABLE) ? ltfsStatus : CPCStatus.INTERMEDIATE;
                if (ltfsStatus != ltfsStatusHierarchyChanged)
                {
                    Logger.Debug($"CPC: LTFS status changed by hierarchy: {ltfsStatus} -> {ltfsStatusHierarchyChanged}");
                }
                ltfsStatus = ltfsStatusHierarchyChanged;
                
                Logger.Debug($"CPC: After hierarchy - LTO: {ltoStatus}, VC++: {visualCStatus}, LTFS: {ltfsStatus}");
            }
            else
            {
                // Fallback if ManifestChecker failed - show error state
                Logger.Error("CPC: ManifestChecker failed - unable to determine dependency status");
                // Both statuses start as FAILED and go through the same hierarchy. The VC++ value
                // here is never SUCCESS, so LTFS always ends at INTERMEDIATE, and VC++ shows
                // FAILED only when the drive is usable.
                CPCStatus unknownVcStatus = CPCStatus.FAILED;
                CPCStatus unknownLtfsStatus = CPCStatus.FAILED;
                ltfsStatusText = "Unable to check IBM LTFS dependencies";
                visualCStatusText = "Unable to check Visual C++ dependencies";

                // Apply same hierarchy logic for consistency
                var visualCStatusValidateHierarchyChange = (ltoStatus != CPCStatus.SUCCESS && ltoStatus != CPCStatus.UPDATEAVAILABLE) ? CPCStatus.INTERMEDIATE : unknownVcStatus;
                var ltfsStatusValidateHierarchyChange = (ltoStatus == CPCStatus.SUCCESS || ltoStatus == CPCStatus.UPDATEAVAILABLE) && unknownVcStatus == CPCStatus.SUCCESS ? unknownLtfsStatus : CPCStatus.INTERMEDIATE;

                visualCStatus = visualCStatusValidateHierarchyChange;
                ltfsStatus = ltfsStatusValidateHierarchyChange;
                showVcButton = false;
                showLtfsButton = false;
                
                Logger.Debug($"CPC: Manifest failure fallback - VC++: {visualCStatus}, LTFS: {ltfsStatus}");
            }

            // Update UI properties
            LoadingIconVisible = loadingIconVisible;
            LtoStatus = ltoStatus;
            LtoStatusText = ltoStatusText;
            VisualCStatus = visualCStatus;
            VisualCStatusText = visualCStatusText;
            ShowVCButton = showVcButton;
            VCButtonText = vcButtonText;
            LtfsStatus = ltfsStatus;
            LtfsStatusText = ltfsStatusText;
            ShowLtfsButton = showLtfsButton;
            LtfsButtonText = ltfsButtonText;

            FirmwareUpdateAvailable = firmwareUpdateAvailable;
            FirmwareUpdateAvailableText = firmwareUpdateAvailableText;

            // Uses the statuses after the hierarchy, so an update that was masked to INTERMEDIATE
            // by a missing drive does not count.
            SoftwareUpdateAvailable = visualCStatus == CPCStatus.UPDATEAVAILABLE || ltfsStatus == CPCStatus.UPDATEAVAILABLE;

            // Demo mode passes regardless of everything else. Otherwise a compatible drive is
            // required, plus either the report's IsAllOk or all four installed and up-to-date
            // flags. If the manifest check failed before setting the up-to-date flags, they keep
            // false from Reset, and only demo mode can pass.
            bool passed = DeviceCommunicationProvider.Instance.DemoModeActive || (CompatibleLtoDriveConnected && ((_manifestReport?.IsAllOk ?? false) || (VisualCInstalled && VisualCUpToDate && IbmLtfsInstalled && IbmLtfsVersionUpToDate)));
            PreflightChecksPassed = passed;
            // Called after PreflightChecksPassed is set, because it reads that property to decide
            // what navigation to enable.
            SetNavigationProperties();

            Logger.Info($"CPC: Final status - LTO: {ltoStatus}, VC++: {visualCStatus}, LTFS: {ltfsStatus}");
            Logger.Info($"CPC: Preflight checks passed: {passed}");
        }

        /// <summary>
        /// Delegates to LtfsHelper and logs the result; RunPreflightChecks reads the registry
        /// version only when this returns true.
        /// </summary>
        private bool IsIbmLtfsInstalled()
        {
            Logger.Debug("CPC: Checking for IBM LTFS installations...");
            
            bool isInstalled = LtfsHelper.IsInstalled();
            
            Logger.Info($"CPC: IBM LTFS installed: {isInstalled}");
            return isInstalled;
        }

        /// <summary>
        /// Counts Quantum LTFS as installed when either of the two registry product names is found.
        /// </summary>
        private bool IsQuantumLtfsInstalled()
        {
            Logger.Debug("CPC: Checking for Quantum LTFS installations...");
            
            bool modelB = RegistryUtility.IsInstalled("LTFS for Windows");
            bool modelC = RegistryUtility.IsInstalled("LTFS SDE");
            
            Logger.Debug($"CPC: LTFS for Windows (Model B): {modelB}");
            Logger.Debug($"CPC: LTFS SDE (Model C): {modelC}");
            
            bool isInstalled = modelB || modelC;
            Logger.Info($"CPC: Quantum LTFS installed: {isInstalled}");
            return isInstalled;
        }

        #endregion

        #region ICommand Action
        /// <summary>
        /// Takes the URL from the last manifest report, so the link follows whatever the manifest
        /// named for the current runtime result. The null checks cover a missing report, a missing
        /// runtime result and a missing URL.
        /// </summary>
        private void DownloadVisualC()
        {
            Logger.Info("CPC: User requested Visual C++ download");

            string downloadUrl = string.Empty;

            // Use manifest data if available
            if (_manifestReport?.VisualCppResult?.DownloadUrl != null && !string.IsNullOrEmpty(_manifestReport.VisualCppResult.DownloadUrl))
            {
                downloadUrl = _manifestReport.VisualCppResult.DownloadUrl;
                Logger.Info($"CPC: Using manifest URL for Visual C++ download: {downloadUrl}");
            }
            else
            {
                Logger.Warn($"CPC: No manifest URL available for Visual C++, using fallback URL");
            }

            Logger.Debug($"CPC: Opening browser to: {downloadUrl}");
            BrowserHelper.OpenInDefaultBrowser(downloadUrl);
        }

        /// <summary>
        /// Same lookup as DownloadVisualC, but it reads the LTFS result of the last manifest
        /// report.
        /// </summary>
        private void DownloadLtfs()
        {
            Logger.Info("CPC: User requested LTFS download");

            string downloadUrl = string.Empty;

            // Use manifest data if available
            if (_manifestReport?.LtfsResult?.DownloadUrl != null && !string.IsNullOrEmpty(_manifestReport.LtfsResult.DownloadUrl))
            {
                downloadUrl = _manifestReport.LtfsResult.DownloadUrl;
                Logger.Info($"CPC: Using manifest URL for LTFS download: {downloadUrl}");
            }
            else
            {
                Logger.Warn($"CPC: No manifest URL available for LTFS, using fallback URL");
            }

            Logger.Debug($"CPC: Opening browser to: {downloadUrl}");
            BrowserHelper.OpenInDefaultBrowser(downloadUrl);
        }

        /// <summary>
        /// Opens a fixed firmware documentation page; it does not depend on the drive or the
        /// manifest.
        /// </summary>
        private void UpdateFirmware()
        {
            BrowserHelper.OpenInDefaultBrowser("https://docs.tapevendor.example/canister/firmware");
        }
        #endregion

        #region Navigation Properties
        /// <summary>
        /// Maps the pass result onto the navigation bar. On a pass, the forward arrow and back are
        /// enabled and back-to-main is shown. On a failure, the forward arrow is shown but
        /// disabled. backVisible, header and navigationAllowed keep their defaults in both cases.
        /// </summary>
        private void SetNavigationProperties()
        {
            string header = string.Empty;
            bool navigationAllowed = false;

            #region Back
            bool backAllowed = false;
            bool backVisible = false;
            string backToMain = string.Empty;
            bool backToMainAllowed = false;
            bool backToMainVisible = false;

            #endregion

            #region Forward
            bool forwardArrowAllowed = false;
            bool forwardArrowVisible = false;

            if (PreflightChecksPassed)
            {
                forwardArrowVisible = true;
                forwardArrowAllowed = true;

                backAllowed = true;
                backToMainVisible = true;
            }
            else
            {
                forwardArrowVisible = true;
            }
            
            #endregion

            // The arguments are positional and several share the bool type, so their order must
            // match the NavigationProperties constructor.
            var navProp = new NavigationProperties(backVisible, backAllowed, backToMainVisible, backToMain, backToMainAllowed, header, navigationAllowed, forwardArrowVisible, forwardArrowAllowed);
            NavigationProvider.Instance.SetNavigationProperties(navProp);
        }

        #endregion
    }
}
