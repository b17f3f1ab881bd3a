using FenleNex.Win.Canister.CanisterEngine.Entities;

namespace FenleNex.Win.Canister.CanisterEngine.Services;

/// <summary>
/// Queues archive and retrieve transfers and lists loaded tapes for CLI and UI callers.
/// </summary>
public interface ITransferOrchestrationService
{
  /// <summary>
  /// Queues an archive transfer for the specified source directories and destination tape.
  /// </summary>
  /// <param name="sources">The directories to archive.</param>
  /// <param name="destinationTape">The destination tape label.</param>
  /// <param name="destinationFolder">The destination folder path on the tape.</param>
  /// <param name="ct">A cancellation token for the async operation.</param>
  /// <returns>A <see cref="TransferOrchestrationResult"/> indicating success or failure with a validation error.</returns>
  Task<TransferOrchestrationResult> AddArchiveAsync(string[] sources, string destinationTape, string destinationFolder, CancellationToken ct = default);

  /// <summary>
  /// Queues a retrieve transfer for the specified source directories, source tape, and destination path.
  /// </summary>
  /// <param name="sources">The directories to retrieve.</param>
  /// <param name="sourceTape">The source tape label.</param>
  /// <param name="destinationPath">The destination path to retrieve files to.</param>
  /// <param name="ct">A cancellation token for the async operation.</param>
  /// <returns>A <see cref="TransferOrchestrationResult"/> indicating success or failure with a validation error.</returns>
  Task<TransferOrchestrationResult> AddRetrieveAsync(string[] sources, string sourceTape, string destinationPath, CancellationToken ct = default);

  /// <summary>
  /// Retrieves all currently loaded, queueable tapes.
  /// </summary>
  /// <param name="outputPath">Optional output path to write the tape list to.</param>
  /// <param name="ct">A cancellation token for the async operation.</param>
  /// <returns>A <see cref="TapeQueryResult"/> containing the matching tapes.</returns>
  Task<TapeQueryResult> GetTapesAsync(string outputPath = null, CancellationToken ct = default);

}
