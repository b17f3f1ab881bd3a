/*
 * Serves as the app's one shared source of folder paths, release-channel web addresses,
 * license-dependent naming and mode, and machine identity. Folder paths are rebuilt on every read
 * from the user's roaming application data folder. The catalog and transfer-log folders can be
 * redirected by registry values, but only when those values point at an existing directory. The
 * fixed release type picks development, staging or production addresses. LicenseController state
 * decides AllowPro, which sets AppName and can force CanisterMode back to Archive. Hardware
 * ID, OS version and application version are cached on first read, and only the CanisterMode
 * setter raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using FenleNex.Win.Canister.Utilities.Resources.Types;
using FenleNex.Win.SharedDependencies.LicenseController.License;
using FenleNex.Win.SharedDependencies.UpdateController.Types;
using FenleNex.Win.SharedDependencies.Utilities.Collection;
using FenleNex.Win.SharedDependencies.Utilities.Hardware;
using FenleNex.Win.SharedDependencies.Utilities.OperatingSystem;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using System.IO;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using FenleNex.Win.SharedDependencies.LicenseController.License.Types;

namespace FenleNex.Win.Canister.Utilities.CanisterSettings
{
    public class SettingProvider : INotifyPropertyChanged
    {
        private static SettingProvider s_canSettingProvider;

        /// <summary>
        /// Created on first access and reused after that. The private constructor makes this the
        /// only way to get an instance.
        /// </summary>
        public static SettingProvider Instance => s_canSettingProvider ??= new SettingProvider();


        #region const variables
        public const string BETA_FEEDBACK_URL = "https://video.vendor.example/app/canister/windowsbetafeedback";

        // The appName holder of formers sessions
        private const string CONNECT_APPNAME = "Canister";

        /// <summary>
        /// Fixed to Stable, so every channel switch below resolves to its production address. Alpha
        /// would select development and Beta staging.
        /// </summary>
        private readonly ReleaseTypeEnum _appReleaseType = ReleaseTypeEnum.Stable;

        private const string CONNECT_DOCS = "https://video.vendor.example/app/canister/connect";
        private const string CONNECT_DEVELOP = "https://connect-dev.run.vendor.example";
        private const string CONNECT_STAGING = "https://connect-stg.run.vendor.example";
        private const string CONNECT_PRODUCTION = "https://connect.vendor.example";

        private const string STORE_URL = "https://video.vendor.example/store/canister";

        private const string LICENSEMANAGER_STORE_DEVELOP = "https://store-dev.run.vendor.example/products/canister/licenses";
        private const string LICENSEMANAGER_STORE_STAGING = "https://store-stg.run.vendor.example/products/canister/licenses";
        private const string LICENSEMANAGER_STORE_PRODUCTION = "https://store.vendor.example/products/canister/licenses";

        public const string PRO_FEATURES_URL = "https://vendor.example/products/canister?filter=pro";

        public const string APPLICATION_NAME = "Canister";
        public const string APPLICATION_NAME_PRO = "Canister Pro";
        public const string URL_PROTOCOL = "canister://";

        public const string CANISTER_FOLDERNAME = "Canister";
        public const string CANISTER_LOGSFOLDER = "Logs";
        public const string CANISTER_CATALOGSFOLDER = "Catalogs";
        public const string CANISTER_CATALOGCURRENTFOLDER = "Current";
        public const string CANISTER_CATALOGHISTORYFOLDER = "History";
        public const string CANISTER_TEMPFOLDER = "Temp";

        // define log name constants
        public const string CANISTERLOG = "Canister.log";
        public const string SESSIONLOG = "Session.log";
        public const string CALLBACKLOG = "CanisterCallback.log";

        public const string CRASH_REPORTS_FOLDERNAME = "Crash Reports";

        public const string TRANSFER_LOGS_FOLDERNAME = "Transfer Logs";

        public const string SESSION_LOGS_FOLDERNAME = "Session Logs";
        public const string OFFLINE_ACTIVATION_EXT = ".canar";

        // define file name constants
        public const string ACKNOWLEDGMENTS = @"..\content\Acknowledgments.pdf";
        /// <summary>
        /// Like ACKNOWLEDGMENTS, this path climbs one level above the executable directory into
        /// content. Path.Combine keeps the ".." segment as it is and does not normalize it.
        /// </summary>
        public const string LOGO = @"..\content\Canister.png";

        public const int UI_ENUMERATION_STEP = 1000;
        public const int LOG_ENUMERATION_STEP = 10000;
        #endregion

        #region class variables
        private Version m_ApplicationVersion;
        private OSVersion _oSVersion;


        #endregion

        #region Public Properties

        private Guid _hardwareID;

        private SettingProvider()
        {
            // Starts the hardware lookup early so that later reads of HardwareID find the value
            // already cached.
            SetHardwareId();
        }

        private void SetHardwareId()
        {
            // The task is not awaited, so the constructor returns at once. Reading the property
            // only fills the _hardwareID cache, and the discarded local has no other use.
            Task.Run(async () =>
            {
                var tmp = HardwareID;
            });
        }
        public Guid HardwareID
        {
            get
            {
                // Guid.Empty means "not yet computed". If the lookup itself returns an empty Guid,
                // every read repeats the lookup.
                if (_hardwareID == Guid.Empty)
                {
                    _hardwareID = SystemInformation.GetHardWareInformation().Guid;
                }
                return _hardwareID;
            }
        }

        /// <summary>
        /// Shares AppReleaseType with ConnectReleaseType, so connect and store addresses always
        /// come from the same channel.
        /// </summary>
        public static ReleaseTypeEnum LicenseManagerReleaseType => Instance.AppReleaseType;

        /// <summary>
        /// Pro needs both an activated license and the Pro flag. An activated non-Pro license gives
        /// neither IsPro nor IsTrial.
        /// </summary>
        public bool IsPro => LicenseController.Instance.LicenseInformation.LicenseState == LicenseState.Activated &&
                                            LicenseController.Instance.LicenseInformation.Pro;

        public bool IsTrial => LicenseController.Instance.LicenseInformation.LicenseState.In(LicenseState.TopTrial, LicenseState.Trial);

        /// <summary>
        /// Trial states unlock Pro features here too. AppName and CanisterMode depend on this
        /// rather than on IsPro.
        /// </summary>
        public bool AllowPro => IsPro || IsTrial;
        public static string ConnectWebsite
        {
            get
            {
                // Alpha maps to develop and Beta to staging. Stable and any other value fall
                // through to production.
                return ConnectReleaseType switch
                {
                    ReleaseTypeEnum.Alpha => CONNECT_DEVELOP,
                    ReleaseTypeEnum.Beta => CONNECT_STAGING,
                    _ => CONNECT_PRODUCTION,
                };
            }
        }

        public static string ConnectClientAppName => CONNECT_APPNAME;

        public static string ConnectDocs => CONNECT_DOCS;

        public static ReleaseTypeEnum ConnectReleaseType => Instance.AppReleaseType;

        public static string CanisterStoreURL => STORE_URL;

        public static string LicenseManagerStoreURL
        {
            get
            {
                // Uses the same channel mapping as ConnectWebsite, but selects the license store
                // addresses.
                return LicenseManagerReleaseType switch
                {
                    ReleaseTypeEnum.Alpha => LICENSEMANAGER_STORE_DEVELOP,
                    ReleaseTypeEnum.Beta => LICENSEMANAGER_STORE_STAGING,
                    _ => LICENSEMANAGER_STORE_PRODUCTION,
                };
            }
        }

        /// <summary>
        ///  Gets the desktop application name
        /// </summary>
        public string AppName
        {
            get
            {
                // During a trial the name is already the Pro name, because AllowPro includes
                // IsTrial.
                if (!AllowPro)
                {
                    return APPLICATION_NAME;
                }

                return APPLICATION_NAME_PRO;
            }
        }


        /// <summary>
        ///  Gets the Application Data folder for the desktop application
        /// </summary>
        public string CanisterApplicationDataFolder
        {
            get
            {
                // Resolves to the roaming AppData folder plus "Canister", for example
                // ...\AppData\Roaming\Canister. The folder is not created here.
                return Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), CANISTER_FOLDERNAME);
            }
        }

        /// <summary>
        ///  Gets the Application Data folder for the Canister Catalogs.
        /// </summary>
        public string CanisterCatalogsFolder
        {
            get
            {
                var alternativeCatalogLocation = RegistrySettings.Instance.GetValue<string>(RegistryKeys.AlternativeCatalogLocation);
                // The override is checked on every read. If the registry value is empty or its
                // directory no longer exists, the result falls back to the Catalogs subfolder of
                // the data folder.
                if (string.IsNullOrEmpty(alternativeCatalogLocation) || !Directory.Exists(alternativeCatalogLocation))
                {
                    return Path.Combine(CanisterApplicationDataFolder, CANISTER_CATALOGSFOLDER);
                }
                else
                {
                    return alternativeCatalogLocation;
                }
            }
        }

        /// <summary>
        ///  Gets the Application Data folder for the Canister temp files.
        /// </summary>
        public string CanisterTempFolder
        {
            get
            {
                return Path.Combine(CanisterApplicationDataFolder, CANISTER_TEMPFOLDER);
            }
        }

        /// <summary>
        ///  Gets the Application Data folder for the Canister, INTERNAL USE ONLY!!
        /// </summary>
        public string CanisterLogsFolder
        {
            get
            {
                // Other log locations (TransferLogsFolder, SessionLogsFolder) are built beneath
                // this Logs folder.
                return Path.Combine(this.CanisterApplicationDataFolder, CANISTER_LOGSFOLDER);
            }
        }

        /// <summary>
        ///  Gets the Application Data folder for the Canister Transfer Logs.
        /// </summary>
        public string TransferLogsFolder
        {
            get
            {
                var alternativeTransferLogsLocation = RegistrySettings.Instance.GetValue<string>(RegistryKeys.AlternativeTransferLogsLocation);
                // Same fallback rule as the catalogs. An empty or missing override directory gives
                // Logs\Transfer Logs under the data folder.
                if (string.IsNullOrEmpty(alternativeTransferLogsLocation) || !Directory.Exists(alternativeTransferLogsLocation))
                {
                    return Path.Combine(CanisterLogsFolder, TRANSFER_LOGS_FOLDERNAME);
                }
                else
                {
                    return alternativeTransferLogsLocation;
                }
            }
        }

        /// <summary>
        /// Has no registry override, unlike TransferLogsFolder. It always sits under Logs.
        /// </summary>
        public string SessionLogsFolder => Path.Combine(CanisterLogsFolder, SESSION_LOGS_FOLDERNAME);

        public int TapeSettleTimeoutSeconds
        {
            get
            {
                var tapeSettleTimeoutSeconds = RegistrySettings.Instance.GetValue<int>(RegistryKeys.TapeSettleTimeoutSeconds);
                // A stored value of zero or less is replaced by 300 seconds. For example, 0 gives
                // 300, while 45 stays 45.
                if (tapeSettleTimeoutSeconds <= 0)
                {
                    return 300;
                }
                else
                {
                    return tapeSettleTimeoutSeconds;
                }
            }
        }

        public string CrashReportsFolder => Path.Combine(CanisterApplicationDataFolder, CRASH_REPORTS_FOLDERNAME);

        /// <summary>
        ///  Gets the version of the application
        /// </summary>
        public Version ApplicationVersion
        {
            get
            {
                // The first read caches the version and writes the build string to the registry.
                // Later reads skip that write for the rest of the process.
                if (m_ApplicationVersion is null)
                {
                    m_ApplicationVersion = ApplicationInfo.ApplicationVersion;
                    // The build string is the friendly version, then the revision in parentheses,
                    // then " - α" for Alpha, " - β" for Beta, or nothing for Stable.
                    var buildVersion = $"{VersionFormatting.ToFriendlyString(m_ApplicationVersion, false)} ({m_ApplicationVersion.Revision}){(AppReleaseType == ReleaseTypeEnum.Alpha ? " - α" : AppReleaseType == ReleaseTypeEnum.Beta ? " - β" : string.Empty)}";
                    RegistrySettings.Instance.SetValue(RegistryKeys.BuildVersion, buildVersion);
                }

                return m_ApplicationVersion;
            }
        }

        public ReleaseTypeEnum AppReleaseType => _appReleaseType;

        public CanisterMode CanisterMode
        {
            get
            {
                var mode = RegistrySettings.Instance.GetValue<CanisterMode>(RegistryKeys.CanisterMode);

                // A stored Migrate mode is downgraded once the license no longer allows Pro. The
                // downgrade is written back, so later reads see Archive even if Pro is allowed
                // again.
                if (mode == CanisterMode.Migrate && !AllowPro)
                {
                    mode = CanisterMode.Archive;
                    RegistrySettings.Instance.SetValue(RegistryKeys.CanisterMode, mode);
                }

                return mode;
            }
            set
            {
                // The setter stores any mode without checking the license. The getter enforces the
                // license on the next read.
                RegistrySettings.Instance.SetValue(RegistryKeys.CanisterMode, value);
                // The only change notification in the class. Other properties change without
                // notifying bound views.
                OnPropertyChanged();
            }
        }

        public OSVersion OSVersion
        {
            get
            {
                // OSVersion.None marks "not yet detected". The OS is queried once, then the result
                // is reused.
                if (_oSVersion == OSVersion.None)
                {
                    _oSVersion = OSVersionInfo.GetOSVersion();
                }
                return _oSVersion;
            }
        }

        /// <summary>
        /// The directory of the running assembly. The content-relative paths below are combined
        /// against it.
        /// </summary>
        public string ExecutablePath => Path.GetDirectoryName(ApplicationInfo.ExecutingAssemblyLocation);

        /// <summary>
        ///  Gets the complete Acknowledgments file path
        /// </summary>
        public string CompleteAcknowledgementsPath => Path.Combine(Instance.ExecutablePath, ACKNOWLEDGMENTS);

        /// <summary>
        ///  Gets the complete logo file path
        /// </summary>
        public string CompleteLogoPath => Path.Combine(Instance.ExecutablePath, LOGO);
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call means nothing is raised when no one is subscribed.
            // CallerMemberName supplies the calling property's name, "CanisterMode" here.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
