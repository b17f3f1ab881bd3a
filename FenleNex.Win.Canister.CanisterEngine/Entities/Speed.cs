/*
 * Tracks transfer throughput from timestamped byte counts against a fixed total. Each UpdateSpeed
 * appends a sample and moves a rolling-window start so it trails the newest sample by just over
 * five seconds. It then recomputes current speed over that window, average speed since the start,
 * and remaining time from the current speed. Speeds are whole bytes per second and times whole
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;

namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    public class Speed : ISpeed
    {
        private const int SPEEDINTERVAL = 5; //Seconds
        private readonly long _totalBytesToProcess;
        private List<ByteProgress> DataPoints { get; }
        /// <summary>
        /// Index into DataPoints of the window's first sample; it only moves forward.
        /// </summary>
        private int _indexOfRollingInterval;
        public long CurrentSpeed { get; private set; }
        public long AverageSpeed { get; private set; }
        public TimeSpan ExpectedTimeRemaining { get; private set; }

        public Speed(long totalBytesToProcess)
        {
            _totalBytesToProcess = totalBytesToProcess;
            DataPoints = new List<ByteProgress>();
            _indexOfRollingInterval = 0;
            ExpectedTimeRemaining = new TimeSpan(0, 0, -1); //-1 signifies the timespan is not calculated
        }
        public void UpdateSpeed(ByteProgress byteProgress)
        {
            try
            {
                DataPoints.Add(byteProgress);
                DetermineRollingIntervalIndex(SPEEDINTERVAL, byteProgress.ElapsedMilliseconds);
                CalculateSpeed();
            }
            catch (Exception)
            {
            }
        }

        private void CalculateSpeed()
        {
            // With one sample there is no interval, so every value keeps its previous state,
            // including the -1 s sentinel.
            if (DataPoints.Count <= 1)
            {
                return;
            }

            var indexOfRollingInterval = _indexOfRollingInterval;

            var currentDifferenceInElapsedMilliseconds = DataPoints[^1].ElapsedMilliseconds - DataPoints[indexOfRollingInterval].ElapsedMilliseconds;
            var currentDifferenceInBytesProcessed = DataPoints[^1].BytesProcessed - DataPoints[indexOfRollingInterval].BytesProcessed;

            if (currentDifferenceInElapsedMilliseconds > 0)
            {
                // Example: 2,000,000 bytes at 2000 ms at the window start and 9,000,000 at 9000 ms
                // give 7,000,000 * 1000 / 7000 = 1,000,000 bytes per second.
                CurrentSpeed = currentDifferenceInBytesProcessed * 1000 / currentDifferenceInElapsedMilliseconds;
            }

            // Average is set only once the newest sample is at least 1000 ms in.
            if (DataPoints[^1].ElapsedMilliseconds / 1000 > 0)
            {
                AverageSpeed = DataPoints[^1].BytesProcessed * 1000 / DataPoints[^1].ElapsedMilliseconds;
            }

            if (CurrentSpeed > 0)
            {
                var difference = _totalBytesToProcess - DataPoints[^1].BytesProcessed;
                if (difference > 0)
                {
                    // Integer division truncates: 2,500,000 bytes left at 1,000,000 B/s gives 2
                    // seconds. While CurrentSpeed is 0 the estimate is left unchanged.
                    ExpectedTimeRemaining = TimeSpan.FromSeconds(difference / CurrentSpeed);
                }
                else
                {
                    ExpectedTimeRemaining = TimeSpan.Zero;
                }
            }

            // Reaching the total forces zero even when no speed could be measured yet.
            if (DataPoints[^1].BytesProcessed >= _totalBytesToProcess)
            {
                ExpectedTimeRemaining = TimeSpan.Zero;
            }
        }

        private void DetermineRollingIntervalIndex(int intervalInSeconds, double totalMilliseconds)
        {
            var indexOfFirstPointBelowInterval = _indexOfRollingInterval;
            // Walks forward from the current start, stopping before the newest sample, and keeps
            // the last sample more than intervalInSeconds older than totalMilliseconds. For
            // samples at 0, 2000, 4000, 7000 and 9000 ms with a total of 9000: 0 and 2000 are over
            // 5000 ms old, and 4000 is exactly 5000 and stops the walk, so the start becomes index
            // 1.
            for (var i = _indexOfRollingInterval; i < DataPoints.Count - 1; i++)
            {
                var isOutsideInterval = totalMilliseconds - DataPoints[i].ElapsedMilliseconds > intervalInSeconds * 1000;
                if (!isOutsideInterval)
                {
                    break;
                }
                indexOfFirstPointBelowInterval = i;
            }
            _indexOfRollingInterval = indexOfFirstPointBelowInterval;
        }

        /// <summary>
        /// Estimates remaining time from a caller-supplied speed, using the latest sample, or zero
        /// bytes done when there is none; a non-positive speed or nothing left gives zero.
        /// </summary>
        public TimeSpan ExpectedTimeRemainingBasedOnAverageSpeed(long averageSpeed)
        {
            if (averageSpeed <= 0)
            {
                return TimeSpan.Zero;
            }

            var bytesDifference = _totalBytesToProcess - (DataPoints.Any() ? DataPoints.Last().BytesProcessed : 0);
            if (bytesDifference > 0)
            {
                return TimeSpan.FromSeconds(bytesDifference / averageSpeed);
            }

            return TimeSpan.Zero;
        }
    }
}
