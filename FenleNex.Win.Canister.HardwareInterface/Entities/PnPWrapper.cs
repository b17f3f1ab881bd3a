/*
 * Copies the properties of one WMI Win32_PnPEntity that is a tape drive, or takes them as given
 * (the demo mode's fake drive).
 */
using System.Management;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;

namespace FenleNex.Win.Canister.HardwareInterface.Entities;

public class PnPWrapper : IPnPWrapper
{
    public PnPWrapper(ManagementBaseObject baseObject)
    {
        PNPDeviceID = baseObject["PNPDeviceID"] as string;
        Caption = baseObject["Caption"] as string;
        Description = baseObject["Description"] as string;
        HardwareID = baseObject["HardwareID"] as string[] ?? [];
    }

    public PnPWrapper(string caption, string description, string[] hardwareId)
    {
        Caption = caption;
        Description = description;
        HardwareID = hardwareId;
    }

    public string PNPDeviceID { get; }
    public string Caption { get; }
    public string Description { get; }
    public string[] HardwareID { get; }
}
