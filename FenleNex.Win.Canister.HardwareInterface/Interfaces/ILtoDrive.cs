/*
 * One LTO drive as the LTFS tools list it: the drive letter its tape is assigned to, its address,
 * its serial and its status, plus the tape it holds once mounted. Two objects for the same drive
 * are equal, so a new listing can be merged into the existing objects with Update.
 */
using FenleNex.Win.Canister.HardwareInterface.Enums;

namespace FenleNex.Win.Canister.HardwareInterface.Interfaces;

public interface ILtoDrive
{
    /// <summary>
    /// The bare drive letter, e.g. "E", or empty when the drive is not assigned.
    /// </summary>
    string AssignedDriveLetter { get; }

    string Address { get; }

    string Serial { get; }

    LtoDriveStatus LtoDriveStatus { get; }

    ILto Lto { get; set; }

    /// <summary>
    /// Takes the letter and status of a newer listing of the same drive.
    /// </summary>
    void Update(ILtoDrive ltoDrive);

    /// <summary>
    /// Names the drive's file index; it is the serial.
    /// </summary>
    string GetIdentifier();
}
