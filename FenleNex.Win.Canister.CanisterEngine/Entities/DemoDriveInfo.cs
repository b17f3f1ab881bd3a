/*
 * Models a simulated drive for JSON storage whose free space is always total minus used and is
 * never serialized.
 */
using System.Text.Json.Serialization;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

internal class DemoDriveInfo
{
    public long TotalSize { get; set; }
    public long UsedSpace { get; set; }

    [JsonIgnore]
    public long AvailableFreeSpace => TotalSize - UsedSpace;
    public float CompressionRate { get; set; }

    public DemoDriveInfo()
    {
        // default constructor required for deserialization
    }

    public void AddBytes(long bytes)
    {
        // With CompressionRate 0.5, adding 1000 bytes raises UsedSpace by 500; the cast to long
        // drops any fraction.
        UsedSpace += (long)(bytes * CompressionRate);
    }
}
