using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using FenleNex.Win.Canister.CanisterEngine;
using FenleNex.Win.Canister.HardwareInterface;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Canister.Tests;

/// <summary>
/// Points the application data folder (XDG_CONFIG_HOME on Linux) at a fresh temporary folder
/// before any test runs, so that no test touches the real one.
/// </summary>
internal static class TestAppData
{
    public static string Root { get; private set; }

    [ModuleInitializer]
    internal static void Initialize()
    {
        Root = Path.Combine(Path.GetTempPath(), "canister-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
    }

    public static string NewFolder()
    {
        var folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }
}

/// <summary>
/// The engine follows the drives of the one hardware layer of this process, and tests list drives
/// of their own there: every test that meets the engine starts it here, where LTFS lists no drives,
/// and then the engine stops following them.
/// </summary>
internal static class TestEngine
{
    private static readonly Lazy<CanEngineProvider> s_engine = new(Start);

    public static CanEngineProvider Instance => s_engine.Value;

    private static CanEngineProvider Start()
    {
        // LTFS counts as installed when LtfsPath is set; LtfsCmdRunner reads it once.
        if (string.IsNullOrEmpty(RegistrySettings.Instance.GetValue<string>("LtfsPath")))
            RegistrySettings.Instance.SetValue("LtfsPath", TestAppData.NewFolder());
        var hardware = DeviceCommunicationProvider.Instance;
        var cliTool = hardware.CliTool;
        hardware.CliTool = new NoDrivesCliTool();
        try
        {
            var engine = CanEngineProvider.Instance;
            hardware.LtoDrives.CollectionChanged -= Handler(engine, "LtoDrives_CollectionChanged");
            hardware.PnPWrappers.CollectionChanged -= Handler(engine, "PnPWrappers_CollectionChanged");
            return engine;
        }
        finally
        {
            hardware.CliTool = cliTool;
        }
    }

    private static NotifyCollectionChangedEventHandler Handler(object target, string method) =>
        (NotifyCollectionChangedEventHandler)Delegate.CreateDelegate(typeof(NotifyCollectionChangedEventHandler), target, method);
}

/// <summary>
/// LTFS as a device that lists no drives and prints nothing.
/// </summary>
internal class NoDrivesCliTool : ICliTool
{
    public string Run(string executable) => string.Empty;

    public string Run(string executable, string args) => string.Empty;

    public string Run(string executable, IEnumerable<string> arguments) => string.Empty;
}
