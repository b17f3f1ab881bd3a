/*
 * Reports whether transfer orchestration succeeded and how many transfers it created, or the error
 * message if it failed.
 */
using Indexing.Entities;

namespace FenleNex.Win.Canister.CanisterEngine.Services
{
    /// <summary>
    /// Result of transfer orchestration
    /// </summary>
    public class TransferOrchestrationResult
    {
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        public int TransfersCreated { get; set; }
        /// <summary>
        /// Neither factory sets this; it is assigned afterwards through its public setter.
        /// </summary>
        public SelectionMarkingResult? SelectionResult { get; set; }

        /// <summary>
        /// The count defaults to one transfer when the caller does not pass it.
        /// </summary>
        public static TransferOrchestrationResult Succeeded(int transfersCreated = 1)
        {
            return new TransferOrchestrationResult
            {
                Success = true,
                TransfersCreated = transfersCreated
            };
        }

        public static TransferOrchestrationResult Failed(string errorMessage)
        {
            return new TransferOrchestrationResult
            {
                Success = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
