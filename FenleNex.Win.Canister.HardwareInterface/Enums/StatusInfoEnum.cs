/*
 * Numbered from 1, so the default value 0 matches no member.
 */
namespace FenleNex.Win.Canister.HardwareInterface.Enums;

public enum StatusInfoEnum
{
    Other = 1,
    Unknown = 2,
    Enabled = 3,
    Disabled = 4,
    NotApplicable = 5
}
