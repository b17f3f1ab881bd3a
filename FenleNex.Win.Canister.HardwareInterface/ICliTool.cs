/*
 * Runs an executable, with or without one argument string or with a list of arguments, each handed
 * to it as one, and returns its output as text.
 */
namespace FenleNex.Win.Canister.HardwareInterface;

public interface ICliTool
{
    string Run(string executable);

    string Run(string executable, string args);

    string Run(string executable, IEnumerable<string> arguments);
}
