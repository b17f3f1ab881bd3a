/*
 * Reports the outcome of a tape query: on success, the path of the output file and the list of
 * tapes found; on failure, only a message.
 */
using System.Collections.Generic;

namespace FenleNex.Win.Canister.CanisterEngine.Services
{
    /// <summary>
    /// Represents the result of a tape query operation
    /// </summary>
    public class TapeQueryResult
    {
        public bool Success { get; init; }
        public string? OutputFilePath { get; init; }
        public string? ErrorMessage { get; init; }
        /// <summary>
        /// Taken from tapes.Count when Succeeded builds the result. Failed leaves it at 0 and Tapes
        /// null.
        /// </summary>
        public int TapeCount { get; init; }
        public List<TapeInfo>? Tapes { get; init; }

        public static TapeQueryResult Succeeded(string outputFilePath, List<TapeInfo> tapes)
        {
            return new TapeQueryResult
            {
                Success = true,
                OutputFilePath = outputFilePath,
                TapeCount = tapes.Count,
                Tapes = tapes
            };
        }

        public static TapeQueryResult Failed(string errorMessage)
        {
            return new TapeQueryResult
            {
                Success = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
