/*
 * The output of a system tool (fsutil) does not have the expected form.
 */
namespace FenleNex.Win.Canister.HardwareInterface.Exceptions;

public class ParseException : Exception
{
    public ParseException(string message) : base(message)
    {
    }
}
