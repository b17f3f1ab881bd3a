/*
 * Fakes LTO drives in demo mode with folders in an app-data container. Each folder name holds the
 * drive state as '^'-separated segments: LTO, serial, address, status and an optional drive
 * letter, e.g. LTO^S1^A1^NO_MEDIA^E. Listing turns each folder whose first segment is LTO (in any
 * case) into an LtoDrive and maps its letter with subst. Load, eject, assign and unassign rename
 * the folder to change one segment and then remap the letter, and format empties the folder. Every
 * string result is empty except Assign without an address, and lookup and rename failures are
 * logged at debug level rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using FenleNex.Win.Canister.HardwareInterface.Entities;
using FenleNex.Win.Canister.HardwareInterface.Enums;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using FenleNex.Win.Canister.Utilities.ApplicationData;

namespace FenleNex.Win.Canister.HardwareInterface.Util;

public static class DemoModeUtil
{
    private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

    private const string DemoLtoDirStr = "FakeLtoDrivesDemoMode";
    private const char Separator = '^';
    /// <summary>
    /// Milliseconds that Load, Eject and Assign block to imitate a drive's response time.
    /// </summary>
    private const int DemoModeDelay = 500;

    /// <summary>
    /// Side effect: every listed folder that has a letter segment is mapped to that letter with
    /// subst.
    /// </summary>
    public static List<ILtoDrive> Drives(bool suppressLogging)
    {
        var fakeDrives = GetFakeLtoDriveContainer().GetDirectories().Select(CreateFakeLtoIfValid)
            .Where(ltoDrive => ltoDrive != null);
        return fakeDrives.ToList();
    }

    public static string Load(string mountLocation)
    {
        Thread.Sleep(DemoModeDelay);
        // Finds the folder whose letter segment (index 4) equals mountLocation and sets its status
        // segment (index 3), e.g. LTO^S1^A1^NO_MEDIA^E becomes LTO^S1^A1^LTFS_MEDIA^E.
        return EditDirNameAtIndexBySearchIndex(mountLocation, 3, 4, "LTFS_MEDIA");
    }

    public static string Eject(string mountLocation)
    {
        Thread.Sleep(DemoModeDelay);
        return EditDirNameAtIndexBySearchIndex(mountLocation, 3, 4, "NO_MEDIA");
    }

    public static string Check(string mountLocation)
    {
        Logger.Debug($"Clicked 'repair for drive {mountLocation}. Doing nothing, since we're in demo mode");
        return string.Empty;
    }

    public static string Unassign(string mountLocation)
    {
        // The letter mapping is removed first; the rename below then drops the letter segment, and
        // RenameDirectory does not remap because the segment was stripped.
        RemoveVirtualDriveLetter(mountLocation[0]);
        return EditDirNameAtIndexBySearchIndex(mountLocation, 4, 4, string.Empty);
    }

    public static string Assign(string mountLocation, string? ltoDriveAddress)
    {
        if (ltoDriveAddress != null)
        {
            Thread.Sleep(DemoModeDelay);
            // Finds the folder by its address segment (index 2) and writes mountLocation as its
            // letter segment, appending it when the name has only four segments.
            return EditDirNameAtIndexBySearchIndex(ltoDriveAddress, 4, 2, mountLocation);
        }
        else
        {
            var message = $"Could not assign drive with address {ltoDriveAddress} to drive letter {mountLocation}";
            Logger.Debug(message);
            return message;
        }
    }

    public static string Format(string args)
    {
        try
        {
            // Only the first space-separated token is used, matched against the letter segment.
            // Files and subfolders are deleted, but the folder and its name, status included, stay
            // unchanged.
            var firstArg = args.Split(' ')[0];
            var dirInfo = GetDirectoryByIndexValue(firstArg, 4);
            if (dirInfo == null)
            {
                return string.Empty;
            }
            foreach (var file in dirInfo.GetFiles())
            {
                file.Delete();
            }
            foreach (var subDir in dirInfo.GetDirectories())
            {
                subDir.Delete(true);
            }
            return string.Empty;
        }
        catch (Exception e)
        {
            Logger.Debug(e.Message, e);
            return string.Empty;
        }
    }

    /// <summary>
    /// Shared path for the rename operations: finds the folder whose segment at dirNameIndexSearch
    /// matches searchValue, edits the segment at dirNameIndexEdit and renames the folder. It
    /// returns empty text whether or not anything was found or renamed.
    /// </summary>
    private static string EditDirNameAtIndexBySearchIndex(string searchValue, int dirNameIndexEdit, int dirNameIndexSearch, string replacementStr)
    {
        var directoryInfo = GetDirectoryByIndexValue(searchValue, dirNameIndexSearch);
        if (directoryInfo == null)
        {
            Logger.Debug($"Could not find fake drive directory by value '{searchValue}' at index '{dirNameIndexSearch}'");
            return string.Empty;
        }
        var directoryInfoName = directoryInfo.Name;
        var dirNameSplit = directoryInfoName.Split(Separator).ToList();
        if (dirNameSplit.Count < dirNameIndexSearch + 1)
        {
            Logger.Debug($"Fake drive directory name unexpectedly shorter than {dirNameIndexSearch + 1}");
            return string.Empty;
        }
        // The letter is captured before the edit, with '0' for a name that has no letter segment;
        // this captured value, not the edited segment, is what RenameDirectory unmaps and remaps.
        var driveLetter = '0';
        if (dirNameSplit.Count > 4)
        {
            driveLetter = dirNameSplit[4][0];
        }
        var isDriveLetterStripped = ReplaceAtIndexOrRemoveOrAddDriveLetter(dirNameSplit, dirNameIndexEdit, replacementStr);
        var newDirName = string.Join(Separator, dirNameSplit);
        RenameDirectory(directoryInfo, directoryInfoName, newDirName, isDriveLetterStripped, driveLetter);
        return string.Empty;
    }

    /// <summary>
    /// Returns true only when an empty replacement at index 4 removes the letter from a
    /// five-segment name; a four-segment name gets the replacement appended, and otherwise the
    /// segment is overwritten in place.
    /// </summary>
    private static bool ReplaceAtIndexOrRemoveOrAddDriveLetter(List<string> dirNameSplit, int dirNameIndex, string replacementStr)
    {
        if (dirNameSplit.Count == 5 && dirNameIndex == 4 && string.IsNullOrEmpty(replacementStr))
        {
            dirNameSplit.RemoveAt(4);
            return true;
        }
        if (dirNameIndex == 4 && dirNameSplit.Count == 4)
        {
            dirNameSplit.Add(replacementStr);
            return false;
        }
        dirNameSplit[dirNameIndex] = replacementStr;
        return false;
    }

    private static void RenameDirectory(System.IO.DirectoryInfo directoryInfo, string directoryInfoName, string newDirName, bool isDriveLetterStripped, char driveLetter)
    {
        try
        {
            // An unchanged name skips the move, since DirectoryInfo.MoveTo throws when source and
            // destination are the same path, and it also leaves the subst mapping as it was.
            if (directoryInfoName.Equals(newDirName))
            {
                return;
            }
            var newDirFullPath = System.IO.Path.Combine(directoryInfo.Parent!.FullName, newDirName);
            directoryInfo.MoveTo(newDirFullPath);
            // The old mapping is removed before remapping, because subst does not accept a letter
            // that is already substituted.
            RemoveVirtualDriveLetter(driveLetter);
            if (isDriveLetterStripped)
            {
                return;
            }
            CreateVirtualDriveLetter(driveLetter, newDirFullPath);
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed, so callers still receive an empty string.
            Logger.Debug($"{e} - Error renaming directory {directoryInfoName} to {newDirName}");
        }
    }

    /// <summary>
    /// Returns the first match in directory-listing order, or null; when several folders share a
    /// value, only the first is acted on.
    /// </summary>
    public static System.IO.DirectoryInfo? GetDirectoryByIndexValue(string value, int index)
    {
        return GetFakeLtoDriveContainer().GetDirectories()
            .FirstOrDefault(directory => DirectoryMatchesOnIndex(directory, value, index));
    }

    private static bool DirectoryMatchesOnIndex(System.IO.DirectoryInfo directory, string value, int index)
    {
        var dirNameSplit = directory.Name.Split(Separator);
        return dirNameSplit.Length >= index + 1 &&
               dirNameSplit[0].ToUpperInvariant().Equals("LTO") &&
               dirNameSplit[index].ToUpperInvariant().Equals(value.ToUpperInvariant());
    }

    /// <summary>
    /// Missing trailing segments leave empty strings, and a status that names no LtoDriveStatus
    /// member becomes RESET; non-LTO folders yield null, and Drives filters them out.
    /// </summary>
    private static ILtoDrive? CreateFakeLtoIfValid(System.IO.DirectoryInfo subDir)
    {
        var dirNameSplit = subDir.Name.Split(Separator);
        var dirNameSplitCount = dirNameSplit.Length;
        if (dirNameSplitCount < 1 || !dirNameSplit[0].ToUpperInvariant().Equals("LTO"))
        {
            return null;
        }
        var driveLetter = string.Empty; 
        var address = string.Empty;
        var serial = string.Empty;
        var statusAsStr = string.Empty;
        if (dirNameSplitCount >= 5)
        {
            driveLetter = dirNameSplit[4];
            CreateVirtualDriveLetter(driveLetter[0], subDir.FullName);
        }
        if (dirNameSplitCount >= 4)
        {
            statusAsStr = dirNameSplit[3];
        }
        if (dirNameSplitCount >= 3)
        {
            address = dirNameSplit[2];
        }
        if (dirNameSplitCount >= 2)
        {
            serial = dirNameSplit[1];
        }
        var isValidEnum = Enum.TryParse(statusAsStr, true, out LtoDriveStatus status);
        return new LtoDrive(driveLetter, address, serial, isValidEnum ? status : LtoDriveStatus.RESET);
    }

    private static void CreateVirtualDriveLetter(char driveLetter, string path)
    {
        var cliTool = new CliTool();
        // The quotes keep a path with spaces as one argument; any non-empty output is logged.
        var pathWithQuotes = "\"" + path + "\"";
        var args = $"{driveLetter}: {pathWithQuotes}";
        var result = cliTool.Run("subst", args);
        if (string.Empty != result)
        {
            Logger.Debug($"subst {args}\n{result}");
        }
    }

    private static void RemoveVirtualDriveLetter(char driveLetter)
    {
        var cliTool = new CliTool();
        // The output is not checked.
        cliTool.Run("subst", $"{driveLetter}: /D");
    }

    public static System.IO.DirectoryInfo GetFakeLtoDriveContainer()
    {
        var rootDir = CFW.GetOrCreateCanisterAppDataDir();
        return CFW.AddSubDirectoryIfNotYetPresent(rootDir, DemoLtoDirStr);
    }

    public static IPnPWrapper GetFakePnPWrapper()
    {
        // Returns a wrapper built from fixed strings, not from a queried device, so demo mode
        // lists one IBM ULTRIUM-HH8 drive.
        return new FenleNex.Win.Canister.HardwareInterface.Entities.PnPWrapper(
            "IBM ULTRIUM-HH8 SCSI Sequential Device",
            "LTO Tape Drive",
[    "SCSI\\SequentialIBM_____ULTRIUM-HH8_____P381"]);
    }
}
