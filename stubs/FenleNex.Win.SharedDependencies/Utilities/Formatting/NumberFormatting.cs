// Stand-in for the maker's shared library: numbers and durations as shown in file names and logs.
using System.Globalization;

namespace FenleNex.Win.SharedDependencies.Utilities.Formatting;

public static class NumberFormatting
{
    /// <summary>Gives 7 as "07" and 12 as "12".</summary>
    public static string EnsureTwoDigits(this int value) => value.ToString("D2", CultureInfo.InvariantCulture);

    /// <summary>Gives e.g. "1:02:03" for 1 h 2 min 3 s and "0:00:05" for 5 s; whole days count as hours.</summary>
    public static string ToFormattedString(this TimeSpan timeSpan) =>
        $"{(int)timeSpan.TotalHours}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
}
