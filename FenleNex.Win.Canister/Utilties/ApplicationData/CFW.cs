/*
 * Resolves folders under the user's application data directory, creating a "Canister" folder and
 * named subfolders in it on demand, checking the disk on every call.
 */
using System;
using System.IO;
using System.Linq;

namespace FenleNex.Win.Canister.Utilties.ApplicationData;

public static class CFW
{
    const string CanisterStr = "Canister";

    public static DirectoryInfo GetOrCreateAppDataSubdir(string newSubdir)
    {
        return AddSubDirectoryIfNotYetPresent(GetOrCreateCanisterAppDataDir(), newSubdir);
    }

    public static DirectoryInfo GetOrCreateCanisterAppDataDir()
    {
        return AddSubDirectoryIfNotYetPresent(
            new DirectoryInfo(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)),
            CanisterStr);
    }

    public static DirectoryInfo AddSubDirectoryIfNotYetPresent(DirectoryInfo baseDir, string newSubDir)
    {

        // Compares only the names of direct child folders, exactly and case-sensitively.
        if (!(baseDir.GetDirectories().Select(d => d.Name).ToList().Contains(newSubDir)))
        {
            baseDir.CreateSubdirectory(newSubDir);
        }

        // Built from the joined path so both branches return the same kind of result.
        return new DirectoryInfo(Path.Join(baseDir.FullName, newSubDir));
    }
}
