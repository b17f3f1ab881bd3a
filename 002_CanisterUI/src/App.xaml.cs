using System;
using System.Threading.Tasks;
using System.Windows;
using CanisterUI.Helpers;
using CanisterUI.Helpers.CanisterManifest;
using CanisterUI.Helpers.FirmwareUpdates;
using FenleNex.Win.Canister.CanisterEngine;
using FenleNex.Win.Canister.HardwareInterface;
using FenleNex.Win.Canister.Utilities;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using Sentry;

namespace CanisterUI
{
    /// <summary>
    /// Starts Canister: logging, Sentry with the session log attached, demo mode from the
    /// settings, the engine, the dependency manifest and firmware versions that the preflight
    /// checks read, then the main window, which starts at the preflight checks.
    /// </summary>
    public partial class App : Application
    {
        private IDisposable _sentry;

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LogHelper.SetupLoggers();

            // The maker's DSN is not part of the source: an empty DSN keeps Sentry disabled, so
            // nothing is sent.
            _sentry = SentrySdk.Init(options =>
            {
                options.Dsn = string.Empty;
                options.Release = ApplicationInfo.ApplicationVersion.ToString();
            });
            SentrySdk.ConfigureScope(scope => scope.AddAttachment(
                new Sentry.SentryAttachment(AttachmentType.Default, new SentryAttachment(), "Session.log", "text/plain")));

            DeviceCommunicationProvider.Instance.DemoModeActive = RegistrySettings.Instance.GetValue<bool>(RegistryKeys.DemoMode);
            // The engine lists the drives and starts watching for new ones on its first use.
            _ = CanEngineProvider.Instance;

            await Task.WhenAll(ManifestProvider.Instance.InitializeManifestAsync(), FirmwareUpdatesProvider.Instance.GetUpdatesAsync());

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _sentry?.Dispose();
            base.OnExit(e);
        }
    }
}
