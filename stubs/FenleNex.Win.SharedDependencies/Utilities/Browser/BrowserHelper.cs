// Stand-in for the maker's shared library: opens web addresses in the default browser.
using System.Diagnostics;

namespace FenleNex.Win.SharedDependencies.Utilities.Browser;

public static class BrowserHelper
{
    public static void OpenInDefaultBrowser(string url)
    {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
