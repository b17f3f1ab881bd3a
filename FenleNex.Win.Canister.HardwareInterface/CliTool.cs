/*
 * Runs an executable without a window, waits for it to end and returns what it printed (standard
 * output, then standard error) with '\n' line endings, or exactly "" when it printed nothing. An
 * executable that cannot be started gives the reason as its output.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace FenleNex.Win.Canister.HardwareInterface;

public class CliTool : ICliTool
{
    public string Run(string executable)
    {
        return Run(executable, string.Empty);
    }

    public string Run(string executable, string args)
    {
        return Run(new ProcessStartInfo(executable, args));
    }

    public string Run(string executable, IEnumerable<string> arguments)
    {
        return Run(new ProcessStartInfo(executable, arguments));
    }

    private static string Run(ProcessStartInfo startInfo)
    {
        startInfo.UseShellExecute = false;
        startInfo.CreateNoWindow = true;
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        try
        {
            using var process = Process.Start(startInfo)!;
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            return output.Replace("\r\n", "\n");
        }
        catch (Win32Exception e)
        {
            return $"{startInfo.FileName} could not be started: {e.Message}\n";
        }
    }
}
