/*
 * Numbered from 1, so the default value 0 is no named member, and a raw number cast to this type
 * keeps its value even when it has no name.
 */
namespace FenleNex.Win.Canister.HardwareInterface.Enums;

public enum AvailabilityEnum
{
    Other = 1,
    Unknown = 2,
    RunningOrFullPower = 3,
    Warning = 4,
    InTest = 5,
    NotApplicable = 6,
    PowerOff = 7,
    OffLine = 8,
    OffDuty = 9,
    Degraded = 10,
    NotInstalled = 11,
    InstallError = 12,
    PowerSave_Unknown = 13,
    PowerSave_LowPowerMode = 14,
    PowerSave_Standyby = 15,
    PowerCycle = 16,
    PowerSave_Warning = 17
}
