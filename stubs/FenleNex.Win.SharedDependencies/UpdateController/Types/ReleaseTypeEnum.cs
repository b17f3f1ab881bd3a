// Stand-in for the maker's shared library: the release channel.
namespace FenleNex.Win.SharedDependencies.UpdateController.Types;

public enum ReleaseTypeEnum
{
    Stable,
    Alpha,
    Beta,
    Production = Stable,
    Development = Alpha,
    Staging = Beta,
}
