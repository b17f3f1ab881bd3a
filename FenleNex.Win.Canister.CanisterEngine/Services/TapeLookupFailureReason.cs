namespace FenleNex.Win.Canister.CanisterEngine.Services;

/// <summary>Diagnostic reasons why a requested tape name could not be resolved to a loaded, queueable media session. </summary>
public enum TapeLookupFailureReason
{
  /// <summary>The lookup succeeded, or no tape name was involved.</summary>
  None,
  /// <summary>No loaded media session with this exact name exists.</summary>
  NotFound,
  /// <summary>A media session with this name exists, but it is not queueable (for example, an LTO cartridge or an unindexed disk).</summary>
  NotQueueable,
  /// <summary>The collection did not settle within the allotted time.</summary>
  SettleTimeout
}
