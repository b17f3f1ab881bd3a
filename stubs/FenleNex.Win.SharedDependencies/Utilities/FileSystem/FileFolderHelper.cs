// Stand-in for the maker's shared library: file and folder helpers.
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
}
