/*
 * Contract for one transfer between a SourceNode and a DestinationNode, of a given TransferType
 * and observable through property-change notifications. CanExecute, ExecuteAsync, IsRunning and
 * Cancel control its run. The other members report progress, speeds, timing, counters, errors and
 * the log file. The spanning members describe parts keyed by an int part number, and
 * ExecutionEvent reports execution through TransferExecutionEventHandler.
 */
using System.ComponentModel;
using Indexing.Entities;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;

namespace FenleNex.Win.Canister.CanisterEngine.Interfaces;

public interface ITransfer : INotifyPropertyChanged
{
  SourceNode Source { get; }
  DestinationNode Destination { get; }
  string DestinationFolder { get; set; }

  string FinalDestinationRoot { get; set; }
  string TapeName { get; set; }
  HashTypeEnum HashType { get; }

  TransferType TransferType { get; }

  /// <summary>
  /// Settable from outside, unlike TransferProcessState, which only the implementation changes.
  /// </summary>
  CanisterTransferStatus CanisterTransferStatus { get; set; }

  TransferProcessState TransferProcessState { get; }

  long CurrentWriteSpeed { get; }
  long CurrentVerificationSpeed { get; }

  TimeSpan ExpectedTimeRemaining { get; }

  string ErrorDescription { get; set; }
  int CopyProgress { get; set; }
  int VerificationProgress { get; set; }
  string CurrentFile { get; }

  /// <summary>
  /// Write and verification each have their own progress sink and speed tracker, so the two phases
  /// named by TransferProcessState report separately.
  /// </summary>
  IProgress<ByteProgress> WriteProgress { get; set; }
  IProgress<ByteProgress> VerifyProgress { get; set; }

  ISpeed WriteSpeed { get; set; }
  ISpeed VerificationSpeed { get; set; }

  DateTime Started { get; set; }
  DateTime Finished { get; set; }

  TimeSpan Duration { get; }

  string TransferLogFile { get; set; }

  bool CanExecute();
  Task ExecuteAsync();
  bool IsRunning();
  void Cancel();
  /// <summary>
  /// Canceled is settable alongside Cancel, so callers can read or set the flag directly.
  /// </summary>
  bool Canceled { get; set; }
  bool FatalException { get; set; }
  int CopyCounter { get; set; }
  int FilteredCounter { get; set; }
  int DuplicateCounter { get; set; }

  /// <summary>
  /// All spanning members are read-only, so only the implementation decides how a transfer is split
  /// into parts.
  /// </summary>
  bool Spanning { get; }
  bool LastSpanningPart { get; }
  string SpanningLabel { get; }
  int SpanningPart { get; }
  Dictionary<int, string> SpanningParts { get; }
  string SpanningDestinationName { get; }
  System.IO.DriveInfo SpanningDriveInfo { get; }

  TransferSettings TransferSettings { get; }

  event TransferExecutionEventHandler ExecutionEvent;
}

/// <summary>
/// Signature that ExecutionEvent handlers must match; TransferExecutionEventArgs carries the
/// details of each event.
/// </summary>
public delegate void TransferExecutionEventHandler(object sender, TransferExecutionEventArgs e);
