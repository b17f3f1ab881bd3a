using Indexing.Entities;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

/// <summary>
/// Classifies source / destination read or write exceptions into a
/// <see cref="CopyFileFailureReason"/> bucket and a user-facing message.
/// </summary>
internal static class CopyFailureClassifier
{
    // Win32 error codes that indicate the file, device or volume backing the path is unavailable,
    // e.g. a removed USB stick or a disconnected network share.
    private static readonly HashSet<int> DeviceNotReadyErrorCodes = new()
    {
        2,    // ERROR_FILE_NOT_FOUND
        3,    // ERROR_PATH_NOT_FOUND
        21,   // ERROR_NOT_READY
        31,   // ERROR_GEN_FAILURE
        34,   // ERROR_WRONG_DISK
        53,   // ERROR_BAD_NETPATH
        55,   // ERROR_DEV_NOT_EXIST
        64,   // ERROR_NETNAME_DELETED
        1006, // ERROR_FILE_INVALID
        1117, // ERROR_IO_DEVICE
    };

    public static CopyFileFailureReason Classify(Exception exceptionTree, bool onSource, out string message, out int errorNumber)
    {
        message = string.Empty;
        errorNumber = -1;
        if (exceptionTree is null)
        {
            return CopyFileFailureReason.Unknown;
        }

        var leaf = exceptionTree;
        while (leaf.InnerException != null)
        {
            leaf = leaf.InnerException;
        }

        message = leaf.Message;

        switch (leaf)
        {
            case OperationCanceledException:
                errorNumber = leaf.HResult;
                return CopyFileFailureReason.Cancelled;

            case ArgumentException:                          // ArgumentNullException inherits
                errorNumber = leaf.HResult;
                return CopyFileFailureReason.InvalidPath;

            case FileNotFoundException:
                errorNumber = leaf.HResult;
                return onSource ? CopyFileFailureReason.SourceNotFound : CopyFileFailureReason.DestinationNotFound;

            case UnauthorizedAccessException:
                errorNumber = leaf.HResult;
                return CopyFileFailureReason.AccessDenied;

            case IOException ioEx:
            {
                // Win32 error code is in the low 16 bits of the HResult
                var win32Code = ioEx.HResult & 0xFFFF;
                errorNumber = win32Code;
                message = $"Error {win32Code}: {ioEx.Message}";

                return win32Code switch
                {
                    32   => CopyFileFailureReason.AccessDenied,        // ERROR_SHARING_VIOLATION
                    19   => CopyFileFailureReason.DestinationReadOnly, // ERROR_WRITE_PROTECT
                    112  => CopyFileFailureReason.DiskFull,            // ERROR_DISK_FULL
                    1392 => CopyFileFailureReason.FileCorrupt,         // ERROR_FILE_CORRUPT
                    _ when DeviceNotReadyErrorCodes.Contains(win32Code)
                        => onSource ? CopyFileFailureReason.SourceNotFound : CopyFileFailureReason.DestinationNotFound,
                    _ => CopyFileFailureReason.IoError,
                };
            }

            default:
                errorNumber = leaf.HResult;
                return CopyFileFailureReason.Unknown;
        }
    }

    public static CopyFileFailureReason Classify(Exception exception, bool onSource) =>
        Classify(exception, onSource, out _, out _);
}
