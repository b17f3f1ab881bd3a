namespace FenleNex.Win.Canister.Utilities.Resources.Types
{
    /// <summary>
    /// The working mode chosen in the mode control. Migrate is the Pro-gated mode.
    /// </summary>
    public enum CanisterMode
    {
        Archive,
        Migrate,
        Retrieve,
    }
}
