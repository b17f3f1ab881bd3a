/*
 * Read-only contract exposing a transfer item's destination path.
 */
namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    public interface ITransferItemData
    {
        #region Public Properties

        string DestinationPath { get; }

        #endregion Public Properties
    }
}
