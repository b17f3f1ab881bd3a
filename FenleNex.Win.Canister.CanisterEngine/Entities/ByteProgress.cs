using FenleNex.Win.Canister.CanisterEngine.Interfaces;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

/// <summary>
/// Progress report that captures raw bytes processed and elapsed time.
/// </summary>
public class ByteProgress : IProgressReport
{
    public string FileName { get; set; }
    public long BytesProcessed { get; set; }
    public long ElapsedMilliseconds { get; private set; }

    public ByteProgress(string fileName, long bytesProcessed, long elapsedMilliseconds)
    {
        FileName = fileName;
        BytesProcessed = bytesProcessed;
        ElapsedMilliseconds = elapsedMilliseconds;
    }
}
