/*
 * The output of an LTFS tool does not have the expected form.
 */
namespace FenleNex.Win.Canister.HardwareInterface.Exceptions;

public class LtfsReturnValueValidationException : Exception
{
    public LtfsReturnValueValidationException(string message) : base(message)
    {
    }
}
