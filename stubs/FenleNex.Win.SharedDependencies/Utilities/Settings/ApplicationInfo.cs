// Stand-in for the maker's shared library: facts about the running program.
using System.Reflection;

namespace FenleNex.Win.SharedDependencies.Utilities.Settings;

public static class ApplicationInfo
{
    public static Version ApplicationVersion =>
        (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version ?? new Version(1, 0, 0, 0);

    public static string ExecutingAssemblyLocation =>
        (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
}
