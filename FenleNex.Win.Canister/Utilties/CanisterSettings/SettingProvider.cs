/*
 * Supplies application-wide settings through one lazily created shared instance, mostly as
 * computed properties that are re-evaluated on each access. Service addresses for licensing and
 * cloud connect are chosen by switching on the release type. Data, catalog, log and crash folders
 * are built under the roaming application-data folder, and the catalog and transfer-log folders
 * can be redirected by registry values. Hardware id, application version and OS version are
 * fetched once and cached. Changing the operating mode writes it to the registry and raises
 * PropertyChanged so bound views refresh.
 */
using FenleNex.Win.Canister.Utilities;
using FenleNex.Win.Canister.Utilities.Resources.Types;
using FenleNex.Win.SharedDependencies.UpdateController.Types;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using FenleNex.Win.SharedDependencies.Utilities.Hardware;
using FenleNex.Win.SharedDependencies.Utilities.OperatingSystem;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace FenleNex.Win.Canister.Utilties.CanisterSettings
{
    public class SettingProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the shared instance and stays null until Instance is first read.
        /// </summary>
        private static SettingProvider s_canSettingProvider = null;
        private Guid _hardwareID;
        public const string BETA_FEEDBACK_URL = @"https://vendor.example/app/canister/windowsbetafeedback";
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Construction starts the hardware id lookup in the background, so a later read of
        /// HardwareID usually finds it already cached.
        /// </summary>
        private SettingProvider()
        {
            SetHardwareId();
        }
        /// <summary>
        /// Creates the instance on first access and returns that same object on every later access.
        /// </summary>
        public static SettingProvider Instance
        {
            get
            {
                if (s_canSettingProvider == null)
                {
                    s_canSettingProvider = new SettingProvider();
                }

                return s_canSettingProvider;
            }
        }
        #region Global Settings

        /// <summary>
        /// The field is readonly and set only here, so AppReleaseType, and through it every switch
        /// on the release type, resolves to Production.
        /// </summary>
        private readonly ReleaseTypeEnum _appReleaseType = ReleaseTypeEnum.Production;
        private void SetHardwareId()
        {
            // The task only reads HardwareID to fill the cache. Its result is discarded, and the
            // constructor does not wait for it.
            Task.Run(async () => { var nowaitwarning = HardwareID; });
        }

        public Guid HardwareID
        {
            get
            {
                // Guid.Empty marks "not yet fetched". If the lookup itself returns Guid.Empty, the
                // lookup runs again on every access.
                if (_hardwareID == Guid.Empty)
                {
                    _hardwareID = SystemInformation.GetHardWareInformation().Guid;
                }

                return _hardwareID;
            }
        }

        #region LicenseManager

        //License Manager URL
        private const string LICENSEMANAGER_DEVELOP = @"https://account-develop.k8s.vendor.example";
        private const string LICENSEMANAGER_STAGING = @"https://account-staging.k8s.vendor.example";
        private const string LICENSEMANAGER_PRODUCTION = @"https://account.vendor.example";

        public static string LicenseManagerAPI
        {
            get
            {
                // Any release type other than Development or Staging falls through to the
                // production address.
                switch (LicenseManagerReleaseType)
                {
                    case ReleaseTypeEnum.Development:
                        return LICENSEMANAGER_DEVELOP;
                    case ReleaseTypeEnum.Staging:
                        return LICENSEMANAGER_STAGING;
                    default:
                        return LICENSEMANAGER_PRODUCTION;
                }
            }
        }

        /// <summary>
        /// The licensing and connect channels both follow the single application release type, so
        /// they always point at the same environment.
        /// </summary>
        public static ReleaseTypeEnum LicenseManagerReleaseType
        {
            get
            {
                return Instance.AppReleaseType;
            }
        }
        #endregion

        #region Connect

        private const string CONNECT_APPNAME = "Canister";
        private const string CONNECT_DOCS = @"https://vendor.example/app/canister/connect";
        private const string CONNECT_DEVELOP = @"https://connect-dev.run.vendor-cloud.example";
        private const string CONNECT_STAGING = @"https://connect-stg.run.vendor-cloud.example";
        private const string CONNECT_PRODUCTION = @"https://connect.vendor-cloud.example";

        public static string ConnectWebsite
        {
            get
            {
                // Same selection as LicenseManagerAPI: Development and Staging get their own
                // hosts, and every other value gets production.
                switch (ConnectReleaseType)
                {
                    case ReleaseTypeEnum.Development:
                        return CONNECT_DEVELOP;
                    case ReleaseTypeEnum.Staging:
                        return CONNECT_STAGING;
                    default:
                        return CONNECT_PRODUCTION;
                }
            }
        }

        public static string ConnectClientAppName
        {
            get
            {
                return CONNECT_APPNAME;
            }
        }

        public static string ConnectDocs
        {
            get
            {
                return CONNECT_DOCS;
            }
        }
        public static ReleaseTypeEnum ConnectReleaseType
        {
            get
            {
                return Instance.AppReleaseType;
            }
        }
        #endregion

        public const string STORE_URL = @"https://vendor.example/store/canister";
        public const string EXTEND_URL = @"https://store.vendor.example/products/canister/licenses/";
        public static string CanisterStoreURL { get { return STORE_URL; } }
        public const string APPLICATION_NAME = "Canister";
        public const string CANISTER_FOLDERNAME = "Canister";
        public const string CANISTER_LOGSFOLDER = "Logs";
        public const string CANISTER_CATALOGSFOLDER = "Catalogs";
        public const string CANISTER_CATALOGCURRENTFOLDER = "Current";
        public const string CANISTER_CATALOGHISTORYFOLDER = "History";
        public const string CANISTER_TEMPFOLDER = "Temp";
        public const string CANISTERLOG = "Canister.log";
        public const string SESSIONLOG = "Session.log";
        public const string CRASH_REPORTS_FOLDERNAME = "Crash Reports";
        public const string TRANSFER_LOGS_FOLDERNAME = "Transfer Logs";
        public const string SESSION_LOGS_FOLDERNAME = "Session Logs";
        public const string ACKNOWLEDGMENTS = @"..\content\Acknowledgments.pdf";
        public const string LOGO = @"..\content\Canister.png";

        public const int UI_ENUMERATION_STEP = 1000;
        public const int LOG_ENUMERATION_STEP = 10000;

        public string AppName { get { return APPLICATION_NAME; } }

        public string CanisterApplicationDataFolder
        {
            // Resolves to the user's roaming application-data folder plus "Canister". The value is
            // rebuilt on each read and is not created on disk here.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CANISTER_FOLDERNAME); }
        }

        public string CanisterCatalogsFolder
        {
            get
            {
                // The registry is read on every access, so a relocation takes effect without a
                // restart.
                var alternativeFolderLocation = RegistrySettings.Instance.GetValue<string>(RegistryKeys.AlternativeCatalogLocation);

                // The override is used only when it is non-empty and the directory currently
                // exists. For example, a stored "D:\Cat" whose drive is missing falls back to the
                // default Catalogs folder under the application-data folder.
                if (string.IsNullOrEmpty(alternativeFolderLocation) || !Directory.Exists(alternativeFolderLocation))
                {
                    return Path.Combine(CanisterApplicationDataFolder, CANISTER_CATALOGSFOLDER);
                }
                else { return alternativeFolderLocation; }
            }
        }
        public string CanisterTempFolder
        {
            get { return Path.Combine(CanisterApplicationDataFolder, CANISTER_TEMPFOLDER); }
        }

        public string CanisterLogsFolder
        {
            get { return Path.Combine(CanisterApplicationDataFolder, CANISTER_LOGSFOLDER); }
        }
        public string TransferLogsFolder
        {
            get
            {
                // Follows the same override rule as the catalog folder. The default sits inside
                // the Logs folder, whereas SessionLogsFolder below has no registry override.
                var alternativeFolderLocation = RegistrySettings.Instance.GetValue<string>(RegistryKeys.AlternativeTransferLogsLocation);

                if (string.IsNullOrEmpty(alternativeFolderLocation) || !Directory.Exists(alternativeFolderLocation))
                {
                    return Path.Combine(CanisterLogsFolder, TRANSFER_LOGS_FOLDERNAME);
                }
                else { return alternativeFolderLocation; }
            }
        }

        public string SessionLogsFolder
        {
            get { return Path.Combine(CanisterLogsFolder, SESSION_LOGS_FOLDERNAME); }

        }

        public string CrashReportsFolder
        {
            get { return Path.Combine(CanisterApplicationDataFolder, CRASH_REPORTS_FOLDERNAME); }

        }
        private Version m_ApplicationVersion;
        public Version ApplicationVersion
        {
            get
            {
                // The version is read and the build string is written only on the first access.
                // Later calls return the cached Version without touching the registry.
                if (m_ApplicationVersion == null)
                {
                    m_ApplicationVersion = ApplicationInfo.ApplicationVersion;
                    var applicationReleaseType = string.Empty;
                    switch (AppReleaseType)
                    {
                        case ReleaseTypeEnum.Development:
                            applicationReleaseType = " - α";
                            break;
                        case ReleaseTypeEnum.Staging:
                            applicationReleaseType = " - β";
                            break;
                        case ReleaseTypeEnum.Production:
                        default:
                            break;
                    }

                    // The build string is the friendly version, then the revision in parentheses,
                    // then the channel suffix. For a Staging build with revision 45 this is the
                    // friendly text followed by " (45) - β". Production adds no suffix.
                    string buildVersion = $"{m_ApplicationVersion.ToFriendlyString(false)} ({m_ApplicationVersion.Revision}){applicationReleaseType}";

                    // Storing the build string is a side effect of the getter, so the registry
                    // value exists only after something has read ApplicationVersion.
                    RegistrySettings.Instance.SetValue<string>(RegistryKeys.BuildVersion, buildVersion);
                }

                return m_ApplicationVersion;
            }
        }

        public ReleaseTypeEnum AppReleaseType
        {
            get
            {
                return _appReleaseType;
            }
        }

        public CanisterMode CanisterMode
        {
            get
            {
                // Read from the registry on every get, so values written elsewhere show up here.
                // Only this class's setter raises PropertyChanged, though.
                return RegistrySettings.Instance.GetValue<CanisterMode>("CanisterMode");
            }
            set
            {
                // The value is persisted before the notification is raised, so handlers that
                // re-read CanisterMode see the new value.
                RegistrySettings.Instance.SetValue<CanisterMode>("CanisterMode", value);
                this.OnPropertyChanged(nameof(CanisterMode));
            }
        }

        // OS Utilities 
        private OSVersion _oSVersion;
        public OSVersion OSVersion
        {
            get
            {
                // A cached UNSUPPORTED result counts as "not fetched", so on a system that really
                // reports UNSUPPORTED the detection runs on every access.
                if (_oSVersion == OSVersion.UNSUPPORTED)
                {
                    _oSVersion = OSVersionInfo.GetOSVersion();
                }

                return _oSVersion;
            }
        }

        public string ExecutablePath
        {
            get
            {
                // Takes the directory of the running assembly, not the current working directory.
                return System.IO.Path.GetDirectoryName(ApplicationInfo.ExecutingAssemblyLocation);
            }
        }

        public string CompleteAcknowledgementsPath
        {
            get
            {
                // Path.Combine keeps the ".." segment, so the result points into a "content"
                // folder next to the executable's folder. The path is not normalised or checked
                // for existence.
                return Path.Combine(Instance.ExecutablePath, ACKNOWLEDGMENTS);
            }
        }
        public string CompleteLogoPath
        {
            get
            {
                return Path.Combine(Instance.ExecutablePath, LOGO);
            }
        }
        #endregion
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With CallerMemberName, a call without an argument sends the calling property's name.
            // The null-conditional invoke makes a call with no subscribers do nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
