/*
 * One plug-and-play device (a WMI Win32_PnPEntity) that is a tape drive.
 */
namespace FenleNex.Win.Canister.HardwareInterface.Interfaces;

public interface IPnPWrapper
{
    string PNPDeviceID { get; }

    string Caption { get; }

    string Description { get; }

    string[] HardwareID { get; }
}
