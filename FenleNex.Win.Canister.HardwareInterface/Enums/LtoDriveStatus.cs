/*
 * Member names are the status texts matched case-insensitively from drive listings and demo folder
 * names. Description holds the display text, and RESET is the fallback for any unrecognised
 * status.
 */
using System.ComponentModel;

namespace FenleNex.Win.Canister.HardwareInterface.Enums;

public enum LtoDriveStatus
{
    [Description("Unknown")]
    RESET,
    [Description("No tape")]
    NO_MEDIA,
    [Description("Busy")]
    MEDIA_NOT_READY,
    [Description("Unsupported media")]
    NO_LTFS_MEDIA,
    [Description("Mounted")]
    LTFS_MEDIA,
    [Description("Write-protected")]
    LTFS_WRITE_PROTECTED,
    [Description("Read-only")]
    LTFS_READ_ONLY,
    [Description("Unformatted")]
    LTFS_UNFORMATTED,
    [Description("Data inconsistencies")]
    LTFS_INCONSISTENT
}
