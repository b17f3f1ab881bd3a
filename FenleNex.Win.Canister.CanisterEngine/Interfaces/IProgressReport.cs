/*
 * Pairs a file name with a count of bytes processed.
 */
namespace FenleNex.Win.Canister.CanisterEngine.Interfaces
{
    public interface IProgressReport
    {
        string FileName { get; set; }
        long BytesProcessed { get; set; }
    }
}
