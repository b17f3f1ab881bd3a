// Stand-in for the maker's shared library: version numbers as shown to people.
namespace FenleNex.Win.SharedDependencies.Utilities.Formatting;

public static class VersionFormatting
{
    public static string ToFriendlyString(this Version version, bool includeRevision = false) =>
        includeRevision ? version.ToString(4) : version.ToString(3);
}
