/*
 * Runs an executable, with or without one argument string, and returns its output as text.
 */
namespace FenleNex.Win.Canister.HardwareInterface;

public interface ICliTool
{
    string Run(string executable);

    string Run(string executable, string args);
}
