/*
 * Describes one tape volume as a JSON-serialisable record with camelCase property names, all
 * init-only and set when it is built or deserialised.
 */
using System.Text.Json.Serialization;

namespace FenleNex.Win.Canister.CanisterEngine.Services
{
    /// <summary>
    /// Represents information about a tape drive/volume
    /// </summary>
    public class TapeInfo
    {
        [JsonPropertyName("name")]
        public string Name { get; init; } = string.Empty;

        [JsonPropertyName("serial")]
        public string Serial { get; init; } = string.Empty;

        /// <summary>
        /// Capacity and free space are counted in bytes, and both stay 0 when absent from the JSON.
        /// </summary>
        [JsonPropertyName("totalCapacityBytes")]
        public long TotalCapacityBytes { get; init; }

        [JsonPropertyName("freeBytes")]
        public long FreeBytes { get; init; }

        [JsonPropertyName("driveLetter")]
        public string DriveLetter { get; init; } = string.Empty;

        [JsonPropertyName("status")]
        public string Status { get; init; } = string.Empty;
    }
}
