/*
 * Holds a tape's serial, its volume label and the size figures read from its DriveInfo, with
 * BytesInUse worked out as total minus free.
 */
using System;
using System.IO;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;

namespace FenleNex.Win.Canister.HardwareInterface.Entities;

public class Lto : ILto
{
    public Lto(string serial, string volumeLabel, DriveInfo driveInfo)
    {
        Serial = serial;
        Name = volumeLabel;
        // If TotalSize throws, e.g. for a drive that is not ready, all sizes stay 0; if only
        // AvailableFreeSpace throws, TotalBytes keeps its value.
        try
        {
            TotalBytes = driveInfo.TotalSize;
            AvailableBytes = driveInfo.AvailableFreeSpace;
            BytesInUse = TotalBytes - AvailableBytes;
        }
        catch (Exception)
        {
            // silent drain
        }
    }

    public string Serial { get; }
    public string Name { get; }
    public long TotalBytes { get; }
    public long AvailableBytes { get; }
    public long BytesInUse { get; }
}
