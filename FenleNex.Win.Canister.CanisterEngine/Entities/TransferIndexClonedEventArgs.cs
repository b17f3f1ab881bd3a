/*
 * Internal, empty TransferExecutionEventArgs subtype; adds nothing beyond its type.
 */
namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    internal class TransferIndexClonedEventArgs : TransferExecutionEventArgs
    {
    }
}
