using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CanisterUI.Helpers;
using CanisterUI.Helpers.CanisterManifest;
using CanisterUI.Helpers.FirmwareUpdates;
using CommandAutomation;
using FenleNex.Win.Canister.CanisterEngine;
using FenleNex.Win.Canister.HardwareInterface;
using FenleNex.Win.Canister.Utilities;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using Sentry;

namespace CanisterUI
{
    /// <summary>
    /// Starts Canister: logging, Sentry with the session log attached, the hand-over of the
    /// start argument (a canister:// link or a .canar file) to a Canister that already runs, or else
    /// its commands, demo mode from the settings, the engine, the dependency manifest and firmware versions that the preflight
    /// checks read, then the main window, which starts at the preflight checks.
    /// </summary>
    public partial class App : Application
    {
        private IDisposable _sentry;
        private Mutex _singleInstance;
        private CommandAutomationProvider _automation;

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
                new Sentry.SentryAttachment(AttachmentType.Default, new SentryAttachment(), SettingProvider.SESSIONLOG, "text/plain")));

            var argument = e.Args.FirstOrDefault() ?? string.Empty;
            _singleInstance = new Mutex(true, SettingProvider.APPLICATION_NAME, out var firstInstance);
            if (!firstInstance)
            {
                CommandAutomationProvider.SendArgumentsToRunningInstance(argument);
                Shutdown();
                return;
            }

            _automation = CommandAutomationProvider.Instance;
            _automation.CloseApplicationDelegate = CloseApplication;
            _automation.CrashApplicationDelegate = () => throw new Exception("Test Crash");
            _automation.ThrowSentryExceptionDelegate = () => throw new Exception("Sentry Test Exception");
            _automation.AddCommands(argument);
            if (!await _automation.ProcessCommands())
            {
                Shutdown();
                return;
            }

            DeviceCommunicationProvider.Instance.DemoModeActive = RegistrySettings.Instance.GetValue<bool>(RegistryKeys.DemoMode);
            // The engine lists the drives and starts watching for new ones on its first use.
            _ = CanEngineProvider.Instance;

            await Task.WhenAll(ManifestProvider.Instance.InitializeManifestAsync(), FirmwareUpdatesProvider.Instance.GetUpdatesAsync());

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        /// <summary>
        /// Quits, or with restart starts Canister again with canister://open once this one has
        /// let go of its single-instance mark.
        /// </summary>
        private void CloseApplication(bool restart)
        {
            Dispatcher.Invoke(() =>
            {
                _singleInstance.Dispose();
                if (restart)
                {
                    Process.Start(Environment.ProcessPath, "canister://open");
                }
                Shutdown();
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _automation?.SignalAppShutdown();
            _sentry?.Dispose();
            base.OnExit(e);
        }
    }
}
