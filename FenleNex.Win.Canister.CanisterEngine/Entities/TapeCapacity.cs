using System;
using System.Globalization;
using System.IO;
using FenleNex.Win.SharedDependencies.Utilities.Settings;

namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    /// <summary>
    ///     Provides reusable helpers for determining tape capacity limits.
    /// </summary>
    public static class TapeCapacity
    {
        // <summary>
        //     Returns the effective usable free space on the specified tape drive, accounting for any
        //     configured forced spanning limit and reserved tape index allocation policy.
        // </summary>
        // <param name="drive">The tape drive information to inspect.</param>
        // <returns>The number of bytes that can be used for archive data.</returns>
        public static long GetUsableFreeSpace(DriveInfo drive)
        {
            var availableFreeSpace = drive.AvailableFreeSpace;
            var totalSize = drive.TotalSize;

            var maxTapeSize = RegistrySettings.Instance.GetValue<string>("ForcedSpanningMaximumTapeSize");
            if (!string.IsNullOrEmpty(maxTapeSize) && long.Parse(maxTapeSize) < totalSize)
            {
                totalSize = long.Parse(maxTapeSize);
                // Used space is measured against the drive's real total, then subtracted from the
                // capped size; e.g. 1000 total, 400 free, cap 800 gives 600 used and 200 usable.
                var usedSpace = drive.TotalSize - availableFreeSpace;
                // Clamped at zero because data already written may exceed the configured cap.
                availableFreeSpace = Math.Max(totalSize - usedSpace, 0);
            }

            var reservedPercentage = GetReservedIndexPercentage();
            // Values of 0, 100 or more, or negative ones, reserve nothing rather than consume the
            // whole tape.
            if (reservedPercentage > 0 && reservedPercentage < 100 && totalSize > 0)
            {
                // The reserve is taken from the (possibly capped) total, not from the free space,
                // so a 1000-byte tape at 5 percent always holds back 50 bytes.
                var reservedBytes = (long)(totalSize * (reservedPercentage / 100d));
                availableFreeSpace = Math.Max(availableFreeSpace - reservedBytes, 0);
            }

            return availableFreeSpace;
        }

        // <summary>
        //     Retrieves the configured reserved tape index percentage, falling back to 5 percent if the registry value is missing
        //     or invalid.
        // </summary>
        // <returns>The percentage of each tape reserved for the index stream.</returns>
        public static double GetReservedIndexPercentage()
        {
            var percentage = 5d;
            var reservedIndexPercentage = RegistrySettings.Instance.GetValue<string>("ReservedTapeIndexPercentage");
            // Invariant culture keeps "2.5" parsing the same whatever the machine's locale.
            if (!string.IsNullOrWhiteSpace(reservedIndexPercentage) && double.TryParse(reservedIndexPercentage, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedValue))
            {
                percentage = parsedValue;
            }

            return percentage;
        }
    }
}
