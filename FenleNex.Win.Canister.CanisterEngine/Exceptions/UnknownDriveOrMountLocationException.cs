/*
 * Exception type that can carry an LTO serial and a mount location. The ILto constructor stores
 * the drive's serial without a message. ToString adds both values under the standard exception
 * text whenever either one is set.
 */
using FenleNex.Win.Canister.HardwareInterface.Interfaces;

namespace FenleNex.Win.Canister.CanisterEngine.Exceptions;

[Serializable]
public class UnknownDriveOrMountLocationException : Exception
{
  private readonly string? _ltoId;
  private readonly string? _mountLocation;

  public UnknownDriveOrMountLocationException()
  {
  }

  public UnknownDriveOrMountLocationException(string message) : base(message)
  {
  }

  public UnknownDriveOrMountLocationException(string message, Exception innerException) : base(message , innerException)
  {
  }

  protected UnknownDriveOrMountLocationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }

  /// <summary>
  /// Only the serial is captured here. Message and inner exception stay at the base defaults, so
  /// ToString is what shows which drive was involved.
  /// </summary>
  public UnknownDriveOrMountLocationException(ILto lto)
  {
    _ltoId = lto.Serial;
  }

  public override string ToString()
  {
    // With neither value set, the output is the same as the base exception, so instances built by
    // the message-only constructors print without empty extra lines.
    if (_mountLocation == null && _ltoId == null)
    {
      return base.ToString();
    }
    
    var sb = new System.Text.StringBuilder();
    sb.AppendLine(base.ToString());
    sb.AppendLine($"LTO id: {_ltoId}");
    sb.AppendFormat("mount location: " + _mountLocation);

    return sb.ToString();
  }
}
