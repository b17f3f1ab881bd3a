/*
 * Empty TransferExecutionEventArgs subtype; adds no members, only its type.
 */
namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    public class TransferDeletionEventArgs : TransferExecutionEventArgs
    {
    }
}
