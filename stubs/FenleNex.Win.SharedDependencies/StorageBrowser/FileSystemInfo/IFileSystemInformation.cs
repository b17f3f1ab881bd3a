// Stand-in for the maker's shared library: what the storage browser knows of a file or folder.
namespace FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;

public interface IFileSystemInformation
{
}

public interface IFileInformation : IFileSystemInformation
{
    long Size { get; }
    DateTime LastWriteTimeUtc { get; }
    string Extension { get; }
}

public interface IDirectoryInformation : IFileSystemInformation
{
}
