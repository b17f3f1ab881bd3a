namespace CanisterUI.Pages
{
    /// <summary>
    /// The pages of the main window. MIGRATE is the disk page again, picking the migration's
    /// destinations.
    /// </summary>
    public enum ApplicationPage
    {
        PREFLIGHTCHECKS,
        DROPZONE,
        DISKS,
        MIGRATE,
        TRANSFERS,
        UNLICENSED,
        UPGRADELICENSE,
    }
}
