namespace ZALRELIN.Device
{
    /// <summary>
    /// Whether a bookmark was made by the user or shipped with the device (a preset cannot be edited,
    /// deleted or synced).
    /// </summary>
    public enum BookmarkKind
    {
        Custom = 0,
        Preset = 1,
    }
}
