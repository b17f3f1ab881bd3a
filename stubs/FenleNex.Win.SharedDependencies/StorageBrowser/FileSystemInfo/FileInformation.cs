// Stand-in for the maker's shared library: a file's size, date and extension, read from the file
// system and kept in the catalog JSON.
using System.Security.AccessControl;

namespace FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;

public class FileInformation : IFileInformation
{
    public long Size { get; set; }
    public DateTime LastWriteTimeUtc { get; set; }
    public string Extension { get; set; }

    public FileInformation()
    {
    }

    public FileInformation(string path) : this(new FileInfo(path), null)
    {
    }

    public FileInformation(FileInfo fileInfo, FileSecurity security)
    {
        Size = fileInfo.Exists ? fileInfo.Length : 0;
        LastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
        Extension = fileInfo.Extension;
    }
}
