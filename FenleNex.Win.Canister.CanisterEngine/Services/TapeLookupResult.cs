/*
 * Carries the outcome of finding a tape. Each factory sets Success together with a matching
 * FailureReason, and the failure factories write a message naming the tape identifier or the
 * status that blocked it. All properties are init-only, so a result cannot change after it is
 * created.
 */
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;

namespace FenleNex.Win.Canister.CanisterEngine.Services
{
    /// <summary>
    /// Result of looking up a tape by serial number or name
    /// </summary>
    public class TapeLookupResult
    {
        public bool Success { get; init; }
        /// <summary>
        /// Set only by Found, and null in every failure result.
        /// </summary>
        public LtoNode? Tape { get; init; }
        public string? ErrorMessage { get; init; }
        public TapeLookupFailureReason FailureReason { get; init; }

        public static TapeLookupResult Found(LtoNode tape)
        {
            return new TapeLookupResult
            {
                Success = true,
                Tape = tape,
                FailureReason = TapeLookupFailureReason.None
            };
        }

        public static TapeLookupResult NotFound(string tapeIdentifier)
        {
            return new TapeLookupResult
            {
                Success = false,
                FailureReason = TapeLookupFailureReason.NotFound,
                ErrorMessage = $"Tape '{tapeIdentifier}' not found or not mounted"
            };
        }

        public static TapeLookupResult NotQueueable(string tapeIdentifier, NodeStatus status)
        {
            return new TapeLookupResult
            {
                Success = false,
                FailureReason = TapeLookupFailureReason.NotQueueable,
                ErrorMessage = $"Tape '{tapeIdentifier}' is not queueable (status: {status})"
            };
        }

        /// <summary>
        /// Records SettleTimeout as the reason for whatever message it is given, so any code that
        /// sorts failures by reason will see this case as a settle timeout.
        /// </summary>
        public static TapeLookupResult Failed(string errorMessage)
        {
            return new TapeLookupResult
            {
                Success = false,
                FailureReason = TapeLookupFailureReason.SettleTimeout,
                ErrorMessage = errorMessage
            };
        }
    }
}
