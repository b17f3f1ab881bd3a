/*
 * Finds or creates folders under the user's roaming application data directory, first the Canister
 * folder and then a named child inside it, through one shared check-then-create helper.
 */
using System;
using System.IO;
using System.Linq;

namespace FenleNex.Win.Canister.Utilities.ApplicationData;

/// <summary>
/// Manages the Canister application data directories
/// </summary>
public static class CFW
{
  #region -- private -----------

  private const string CanisterStr = "Canister";

  #endregion private
  #region -- public -----------

  public static DirectoryInfo GetOrCreateAppDataSubdir(string newSubdir)
  {
    return AddSubDirectoryIfNotYetPresent(GetOrCreateCanisterAppDataDir(), newSubdir);
  }

  public static DirectoryInfo GetOrCreateCanisterAppDataDir()
  {
    var baseDir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
    return AddSubDirectoryIfNotYetPresent(baseDir, CanisterStr);
  }

  public static DirectoryInfo AddSubDirectoryIfNotYetPresent(DirectoryInfo baseDir, string newSubDir)
  {
    // Only direct children are listed, and names are compared case-sensitively.
    if (!baseDir.GetDirectories().Select(directoryInfo => directoryInfo.Name).ToList().Contains(newSubDir))
    {
      baseDir.CreateSubdirectory(newSubDir);
    }
    // The path is rebuilt whether or not creation ran, so callers get the same result either way.
    return new DirectoryInfo(Path.Join(baseDir.FullName, newSubDir));
  }
  #endregion public

}
