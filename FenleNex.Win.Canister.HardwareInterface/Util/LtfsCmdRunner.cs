/*
 * Runs the LTFS command-line tools that list drives and that load, eject, check, unassign, assign
 * and format, and logs each call with its output. Each tool is an executable named by a constant
 * below and is found in the folder read from the LtfsPath registry setting when the class is first
 * used. Every operation has two overloads: one runs the tool through the given ICliTool and
 * returns its raw output, and one taking demoModeActive routes to DemoModeUtil instead, which
 * never uses the cliTool. Drive listings are parsed into ILtoDrive objects by ParsingUtil; all
 * other results are returned as text.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using FenleNex.Win.SharedDependencies.Utilities.Settings;

namespace FenleNex.Win.Canister.HardwareInterface.Util;

public static class LtfsCmdRunner
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// Read once in the static initializer, so a changed registry value only takes effect in a new
    /// process.
    /// </summary>
    private static readonly string LtfsPath = RegistrySettings.Instance.GetValue<string>("LtfsPath")!;
    private static readonly string LtfsCmdDrives = "LtfsCmdDrives";
    private static readonly string LtfsCmdAssign = "LtfsCmdAssign";
    private static readonly string LtfsCmdUnassign = "LtfsCmdUnassign";
    private static readonly string LtfsCmdEject = "LtfsCmdEject";
    private static readonly string LtfsCmdCheck = "LtfsCmdCheck";
    private static readonly string LtfsCmdLoad = "LtfsCmdLoad";
    private static readonly string LtfsCmdFormat = "LtfsCmdFormat";

    /// <summary>
    /// Logs the command, then its arguments if any, then the output on a new line, or '---' when
    /// there is no output; e.g. loading E with no output logs the tool path plus ' E', then a line
    /// with ---.
    /// </summary>
    private static void LogLtfsResult(string ltfsResult, string cmd, string args)
    {
        var sb = new StringBuilder();
        sb.Append($"{cmd}");
        if (!string.IsNullOrEmpty(args))
        {
            sb.Append($" {args}");
        }
        sb.Append(string.IsNullOrEmpty(ltfsResult) ? "\n---" : "\n" + ltfsResult);
        Logger.Info(sb);
    }

    private static void LogLtfsResult(string ltfsResult, string cmd)
    {
        LogLtfsResult(ltfsResult, cmd, string.Empty);
    }

    /// <summary>
    /// Lets a caller that listed drives with suppressLogging log the output later; it logs only the
    /// tool name, not the full path.
    /// </summary>
    public static void LogLtfsDrivesResultExternallyDelayed(string ltfsResult)
    {
        LogLtfsResult(ltfsResult, LtfsCmdDrives);
    }

    public static List<ILtoDrive> Drives(ICliTool cliTool, bool suppressLogging)
    {
        // Logging is skipped when suppressLogging is set, but the output is always parsed, so a
        // malformed table throws LtfsReturnValueValidationException from ParsingUtil.
        var fullPath = Path.Combine(LtfsPath, LtfsCmdDrives);
        var ltfsResult = cliTool.Run(fullPath);
        if (!suppressLogging)
        {
            LogLtfsResult(ltfsResult, fullPath);
        }
        return ParsingUtil.ParseIBMDrivesResult(ltfsResult);
    }

    public static List<ILtoDrive> Drives(ICliTool cliTool, bool suppressLogging, bool demoModeActive)
    {
        return demoModeActive ? DemoModeUtil.Drives(suppressLogging) : Drives(cliTool, suppressLogging);
    }

    public static string Load(ICliTool cliTool, string mountLocation)
    {
        var fullPath = Path.Combine(LtfsPath, LtfsCmdLoad);
        var ltfsResult = cliTool.Run(fullPath, mountLocation);
        LogLtfsResult(ltfsResult, fullPath, mountLocation);
        return ltfsResult;
    }

    public static string Load(ICliTool cliTool, string mountLocation, bool demoModeActive)
    {
        return demoModeActive ? DemoModeUtil.Load(mountLocation) : Load(cliTool, mountLocation);
    }

    public static string Eject(ICliTool cliTool, string mountLocation)
    {
        var fullPath = Path.Combine(LtfsPath, LtfsCmdEject);
        var ltfsResult = cliTool.Run(fullPath, mountLocation);
        LogLtfsResult(ltfsResult, fullPath, mountLocation);
        return ltfsResult;
    }

    public static string Eject(ICliTool cliTool, string mountLocation, bool demoModeActive)
    {
        return demoModeActive ? DemoModeUtil.Eject(mountLocation) : Eject(cliTool, mountLocation);
    }

    public static string Check(ICliTool cliTool, string mountLocation)
    {
        var fullPath = Path.Combine(LtfsPath, LtfsCmdCheck);
        var ltfsResult = cliTool.Run(fullPath, mountLocation);
        LogLtfsResult(ltfsResult, fullPath, mountLocation);
        return ltfsResult;
    }

    public static string Check(ICliTool cliTool, string mountLocation, bool demoModeActive)
    {
        return demoModeActive ? DemoModeUtil.Check(mountLocation) : Check(cliTool, mountLocation);
    }

    public static string Unassign(ICliTool cliTool, string mountLocation)
    {
        var fullPath = Path.Combine(LtfsPath, LtfsCmdUnassign);
        var ltfsResult = cliTool.Run(fullPath, mountLocation);
        LogLtfsResult(ltfsResult, fullPath, mountLocation);
        return ltfsResult;
    }

    public static string Unassign(ICliTool cliTool, string mountLocation, bool demoModeActive)
    {
        return demoModeActive ? DemoModeUtil.Unassign(mountLocation) : Unassign(cliTool, mountLocation);
    }

    public static string Assign(ICliTool cliTool, string mountLocation, string ltoDriveAddress)
    {
        var fullPath = Path.Combine(LtfsPath, LtfsCmdAssign);
        // Both values go in one argument string with the mount location first, e.g. 'E A1'.
        var args = mountLocation + " " + ltoDriveAddress;
        var ltfsResult = cliTool.Run(fullPath, args);
        LogLtfsResult(ltfsResult, fullPath, args);
        return ltfsResult;
    }

    public static string Assign(ICliTool cliTool, string mountLocation, string ltoDriveAddress, bool demoModeActive)
    {
        // In demo mode a null address returns an error message and runs nothing.
        return demoModeActive ? DemoModeUtil.Assign(mountLocation, ltoDriveAddress) : Assign(cliTool, mountLocation, ltoDriveAddress);
    }

    public static string Format(ICliTool cliTool, string[] args)
    {
        var fullPath = Path.Combine(LtfsPath, LtfsCmdFormat);
        // Each of args reaches the tool as one argument, as given; the demo overload reads only the
        // first, as the drive letter.
        var result = cliTool.Run(fullPath, args);
        LogLtfsResult(result, fullPath, string.Join(" ", args));
        return result;
    }

    public static string Format(ICliTool cliTool, string[] args, bool demoModeActive)
    {
        return demoModeActive ? DemoModeUtil.Format(string.Join(" ", args)) : Format(cliTool, args);
    }
}
