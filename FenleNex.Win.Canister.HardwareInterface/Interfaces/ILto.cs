/*
 * Exposes a tape's identity and capacity as read-only values. In Lto, BytesInUse is TotalBytes
 * minus AvailableBytes, and all three sizes stay 0 when the drive cannot report them.
 */
namespace FenleNex.Win.Canister.HardwareInterface.Interfaces;

/// <summary>
/// Provides information about a mounted/loaded LTO tape.
/// </summary>
/// <remarks>
/// 'Backup' (= LTFS) formatted LTO tapes provide a serial-number (specified when creating the tape; potentially before manufacturing),
/// Server (=Win32_Partition) hard-drives will provide at least a serial-number (if not, Indexing <see cref="IndexFileSet.PotentiallyCreateVolumeNameFile" />
/// will provide one) and potentially a partition label/volume name.
/// For Client formatted LTO tapes even providing a volume label/name is not true (see above).
/// </remarks>
public interface ILto
{
    string Serial { get; }

    string Name { get; }

    long TotalBytes { get; }

    long AvailableBytes { get; }

    long BytesInUse { get; }
}
