/*
 * One row of the LtfsCmdDrives table, or one demo folder. The drive is known by its serial and
 * address, which stay the same from one listing to the next; its letter and status change.
 */
using FenleNex.Win.Canister.HardwareInterface.Enums;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;

namespace FenleNex.Win.Canister.HardwareInterface.Entities;

public class LtoDrive : ILtoDrive
{
    public LtoDrive(string assignedDriveLetter, string address, string serial, LtoDriveStatus ltoDriveStatus)
    {
        AssignedDriveLetter = assignedDriveLetter;
        Address = address;
        Serial = serial;
        LtoDriveStatus = ltoDriveStatus;
    }

    public string AssignedDriveLetter { get; private set; }
    public string Address { get; }
    public string Serial { get; }
    public LtoDriveStatus LtoDriveStatus { get; private set; }
    public ILto Lto { get; set; }

    public void Update(ILtoDrive ltoDrive)
    {
        AssignedDriveLetter = ltoDrive.AssignedDriveLetter;
        LtoDriveStatus = ltoDrive.LtoDriveStatus;
    }

    public string GetIdentifier()
    {
        return Serial;
    }

    public override bool Equals(object obj)
    {
        return obj is ILtoDrive other && Serial == other.Serial && Address == other.Address;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Serial, Address);
    }

    public override string ToString()
    {
        var letter = string.IsNullOrEmpty(AssignedDriveLetter) ? "-" : AssignedDriveLetter;
        return $"LTO drive {Serial} at {Address} (drive letter {letter}, {LtoDriveStatus})";
    }
}
