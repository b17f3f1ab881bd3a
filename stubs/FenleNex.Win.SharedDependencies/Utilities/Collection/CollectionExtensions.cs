// Stand-in for the maker's shared library: collection helpers.
namespace FenleNex.Win.SharedDependencies.Utilities.Collection;

public static class CollectionExtensions
{
    public static bool In<T>(this T value, params T[] candidates) => candidates.Contains(value);
}
