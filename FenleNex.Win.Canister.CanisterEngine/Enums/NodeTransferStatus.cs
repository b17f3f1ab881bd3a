/*
 * Node transfer states; IDLE is the first member, so it is the zero default.
 */
namespace FenleNex.Win.Canister.CanisterEngine.Enums
{
  public enum NodeTransferStatus
  {
    IDLE,
    ARCHIVING,
    RETRIEVING,
    WAITING,
    MIGRATING
  }
}
