namespace FenleNex.Win.Canister.Interfaces.Enums
{
    /// <summary>
    /// The entries of a node's menu.
    /// </summary>
    public enum NodeMenuButton
    {
        SOURCE_REPLACE,
        SOURCE_CLEAR,
    }
}
