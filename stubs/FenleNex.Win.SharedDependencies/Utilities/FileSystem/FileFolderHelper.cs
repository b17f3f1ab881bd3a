// Stand-in for the maker's shared library: file and folder helpers.
using System.Diagnostics;

namespace FenleNex.Win.SharedDependencies.Utilities.FileSystem;

public static class FileFolderHelper
{
    public static void CreatePath(string path) => Directory.CreateDirectory(path);

    public static void CopyFilesRecursively(string sourcePath, string targetPath)
    {
        foreach (var directory in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Path.Combine(targetPath, Path.GetRelativePath(sourcePath, directory)));
        foreach (var file in Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories))
            File.Copy(file, Path.Combine(targetPath, Path.GetRelativePath(sourcePath, file)), true);
    }

    /// <summary>Lists the files of a folder (full paths); false, with the reason in errors, when it cannot be read.</summary>
    public static bool GetFilesFromDirectory(string path, out string[] files, out int count, out string errors,
        bool recursive = false, string searchPattern = "")
    {
        return List(() => Directory.GetFiles(path, Pattern(searchPattern), Option(recursive)), out files, out count, out errors);
    }

    /// <summary>Lists the subfolders of a folder (full paths); false, with the reason in errors, when it cannot be read.</summary>
    public static bool GetDirectoriesFromDirectory(string path, out string[] directories, out int count, out string errors,
        bool recursive = false, string searchPattern = "")
    {
        return List(() => Directory.GetDirectories(path, Pattern(searchPattern), Option(recursive)), out directories, out count, out errors);
    }

    private static string Pattern(string searchPattern) => string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern;

    private static SearchOption Option(bool recursive) => recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

    private static bool List(Func<string[]> list, out string[] entries, out int count, out string errors)
    {
        try
        {
            entries = list();
            errors = string.Empty;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            entries = Array.Empty<string>();
            errors = e.Message;
            count = 0;
            return false;
        }
        count = entries.Length;
        return true;
    }

    /// <summary>Deletes a file, or a folder with all it holds; with ignoreErrors a failure is swallowed.</summary>
    public static void RemovePath(string path, bool ignoreErrors)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception) when (ignoreErrors)
        {
        }
    }

    public static void CreateFolderIfNotExists(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    public static bool FileOrFolderExists(this string path) => File.Exists(path) || Directory.Exists(path);

    public static bool IsPathUnc(this string path) => path != null && path.StartsWith(@"\\", StringComparison.Ordinal);

    public static void ShowFileOrFolderInExplorer(this string path)
    {
        Process.Start("explorer.exe", $"/select,\"{path}\"");
    }

    public static bool ContainsFiles(this string[] paths) => paths.ContainsFiles(out _);

    public static bool ContainsFiles(this string[] paths, out int count)
    {
        count = paths.Count(File.Exists);
        return count > 0;
    }

    public static bool ContainsFolders(this string[] paths) => paths.ContainsFolders(out _);

    public static bool ContainsFolders(this string[] paths, out int count)
    {
        count = paths.Count(Directory.Exists);
        return count > 0;
    }

    /// <summary>
    /// The folder that holds all the paths: a single folder is its own common path; otherwise the
    /// deepest folder that contains every path, e.g. C:\a for C:\a\x.txt and C:\a\b\y.
    /// </summary>
    public static string GetCommonPath(this string[] paths)
    {
        var folders = paths.Length == 1 && Directory.Exists(paths[0])
            ? new[] { Path.TrimEndingDirectorySeparator(paths[0]) }
            : paths.Select(path => Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(path)) ?? path).ToArray();

        var common = folders[0];
        while (common != null && !folders.All(folder => IsSameOrBelow(folder, common)))
        {
            common = Path.GetDirectoryName(common);
        }

        return common ?? string.Empty;
    }

    private static bool IsSameOrBelow(string folder, string ancestor)
    {
        var prefix = ancestor.EndsWith(Path.DirectorySeparatorChar) ? ancestor : ancestor + Path.DirectorySeparatorChar;
        return folder.Equals(ancestor, StringComparison.OrdinalIgnoreCase) ||
               folder.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }
}
