namespace Indexing.Entities;

/// <summary>
/// Why a file could not be copied.
/// </summary>
public enum CopyFileFailureReason
{
    Unknown,
    Cancelled,
    InvalidPath,
    SourceNotFound,
    DestinationNotFound,
    AccessDenied,
    DestinationReadOnly,
    DiskFull,
    FileCorrupt,
    IoError,
}
