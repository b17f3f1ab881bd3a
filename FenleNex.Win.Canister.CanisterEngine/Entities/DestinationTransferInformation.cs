/*
 * Bundles what one transfer destination needs: the total byte count, separate sinks for write and
 * verification progress, and a position index. The primary constructor copies each argument into a
 * public field.
 */
using System;
using FenleNex.Win.Canister.CanisterEngine.Entities;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

public class DestinationTransferInformation(
  long totalBytesToProcess,
  IProgress<ByteProgress> writeProgress,
  IProgress<ByteProgress> verificationProgress,
  int index = 0)
{
    /// <summary>
    /// Set to 0 when the caller leaves out the index argument.
    /// </summary>
    public int Index = index;
    public IProgress<ByteProgress> WriteProgress = writeProgress;
    public IProgress<ByteProgress> VerificationProgress = verificationProgress;
    public long TotalBytesToProcess = totalBytesToProcess;
}
