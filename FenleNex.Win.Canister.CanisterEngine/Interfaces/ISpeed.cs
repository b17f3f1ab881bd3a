/*
 * Tracks current and average speed from ByteProgress updates and derives a remaining-time
 * estimate. The estimate can also be computed from any supplied average speed.
 */
using System;
using FenleNex.Win.Canister.CanisterEngine.Entities;

namespace FenleNex.Win.Canister.CanisterEngine.Interfaces
{
  public interface ISpeed
  {
    long CurrentSpeed { get; }
    long AverageSpeed { get; }
    TimeSpan ExpectedTimeRemaining { get; }
    void UpdateSpeed(ByteProgress byteProgress);
    TimeSpan ExpectedTimeRemainingBasedOnAverageSpeed(long averageSpeed);
  }
}
