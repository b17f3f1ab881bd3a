// Stand-in for the maker's shared library: a folder's information in the catalog JSON (Canister
// reads none of it).
using System.Security.AccessControl;

namespace FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;

public class DirectoryInformation : IDirectoryInformation
{
    public DirectoryInformation()
    {
    }

    public DirectoryInformation(FileInfo directoryInfo, DirectorySecurity security)
    {
    }
}
